using System.Collections.Generic;

namespace Bralerio.Shared.Report
{
    /// <summary>
    /// The filters and options that a report host hands to a report class.
    /// </summary>
    public class ProcessParameters
    {
        private List<ProcessParameter> parameters = new List<ProcessParameter>();

        public void Add(string name, object value)
        {
            parameters.Add(new ProcessParameter(name, value));
        }

        /// <summary>
        /// Returns the parameter of that name, or null when the host passed none.
        /// </summary>
        public ProcessParameter Item(string name)
        {
            foreach (ProcessParameter parameter in parameters)
            {
                if (parameter.Name == name)
                {
                    return parameter;
                }
            }
            return null;
        }
    }
}
