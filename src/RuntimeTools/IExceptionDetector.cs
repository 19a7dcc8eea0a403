/*
 * Declares an exception detector with one callback for the first exception and one for each
 * exception. It also has a try-get method that returns a bool and gives the message as an out
 * value.
 */
namespace RuntimeTools {
    public interface IExceptionDetector {
        public System.Action<ExceptionDetectorMessage> OnFirstException { set; get; }
        public System.Action<ExceptionDetectorMessage> OnException { set; get; }
        public bool TryGetException(out ExceptionDetectorMessage msg);
    }
}
