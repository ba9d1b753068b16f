namespace Bralerio.AppServices.Exception
{
    /// <summary>
    /// The application's exception: the report classes wrap the errors they catch in it.
    /// </summary>
    public class Exception : System.Exception
    {
        public Exception(string message)
            : base(message)
        {
        }

        public Exception(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
