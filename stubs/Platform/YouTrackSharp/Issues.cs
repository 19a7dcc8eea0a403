// Stand-in for the issue tracker client's issue model: an issue with a summary, a description and named fields.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace YouTrackSharp.Issues
{
    public class Field
    {
        public string Name { get; set; }
        public object Value { get; set; }

        public string AsString() => Convert.ToString(Value, CultureInfo.InvariantCulture);

        public int AsInt32() => Convert.ToInt32(AsString(), CultureInfo.InvariantCulture);
    }

    public class Issue
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public ICollection<Field> Fields { get; } = new List<Field>();

        public Field GetField(string name) => Fields.FirstOrDefault(field => field.Name == name);

        public void SetField(string name, object value)
        {
            Field field = GetField(name);
            if (field == null)
            {
                Fields.Add(new Field { Name = name, Value = value });
            }
            else
            {
                field.Value = value;
            }
        }
    }
}
