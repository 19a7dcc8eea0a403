namespace RuntimeTools
{
    public partial class ExceptionDetectorMenu
    {
        /// <summary>
        /// Shortens one stack trace line to "Class.Method (File.cs:line)". It reads the engine form
        /// "Ns.Class.Method (args) (at Assets/File.cs:12)" and the runtime form
        /// "at Ns.Class.Method(args) in /path/File.cs:line 12". With hyperlinks the file part links
        /// to the source for the editor console.
        /// </summary>
        private string ExtractLocationFromStackTraceLine(string line, bool addHyperlinks)
        {
            string text = line.Trim();
            if (text.StartsWith("at "))
            {
                text = text.Substring(3);
            }

            string path = null;
            string lineNumber = null;
            int engineAt = text.LastIndexOf("(at ");
            int runtimeIn = text.LastIndexOf(" in ");
            if (engineAt >= 0)
            {
                string location = text.Substring(engineAt + 4).TrimEnd(')');
                int colon = location.LastIndexOf(':');
                path = colon > 0 ? location.Substring(0, colon) : location;
                lineNumber = colon > 0 ? location.Substring(colon + 1) : null;
                text = text.Substring(0, engineAt);
            }
            else if (runtimeIn >= 0)
            {
                string location = text.Substring(runtimeIn + 4);
                int marker = location.LastIndexOf(":line ");
                path = marker > 0 ? location.Substring(0, marker) : location;
                lineNumber = marker > 0 ? location.Substring(marker + 6) : null;
                text = text.Substring(0, runtimeIn);
            }

            // The method is the text before its argument list; only the class and method names
            // are kept, e.g. "Ns.Sub.Class.Method" becomes "Class.Method".
            int arguments = text.IndexOf('(');
            string method = (arguments >= 0 ? text.Substring(0, arguments) : text).Trim();
            string[] parts = method.Split('.');
            if (parts.Length > 2)
            {
                method = parts[parts.Length - 2] + "." + parts[parts.Length - 1];
            }

            if (string.IsNullOrEmpty(path))
            {
                return method;
            }

            string fileName = System.IO.Path.GetFileName(path.Replace('\\', '/'));
            string fileText = lineNumber == null ? fileName : fileName + ":" + lineNumber;
            if (addHyperlinks)
            {
                fileText = $"<a href=\"{path}\" line=\"{lineNumber ?? "0"}\">{fileText}</a>";
            }

            return $"{method} ({fileText})";
        }
    }
}
