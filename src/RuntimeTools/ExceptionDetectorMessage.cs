/*
 * Holds one detected exception as a condition string and a stack trace string.
 */
namespace RuntimeTools {
    public struct ExceptionDetectorMessage{
        public string condition;
        public string stacktrace;
    }
}
