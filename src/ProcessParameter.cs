/*
 * Holds a name and a value set once by the constructor and read-only afterwards; neither is
 * checked for null.
 */
namespace Bralerio.Shared.Report
{
    /// <summary>
    /// One named value of a ProcessParameters bag.
    /// </summary>
    public class ProcessParameter
    {
        private string name;
        private object value;

        public ProcessParameter(string name, object value)
        {
            this.name = name;
            this.value = value;
        }

        public string Name
        {
            get { return name; }
        }

        public object Value
        {
            get { return value; }
        }
    }
}
