/*
 * Is the result envelope for web API calls: callers check IsSuccessed, then read Message or the
 * untyped ReturnValue.
 */
namespace Q6AndroidXamarinClient.Models
{
    public class ReturnMessage
    {
        public string ActionCode { get; set; }
        public string Message { get; set; }
        public bool IsSuccessed { get; set; }
        public object ReturnValue { get; set; }
        
        public ReturnMessage()
        {
        }

        public ReturnMessage(string message, bool isSuccessed)
        {
            this.Message = message;
            this.IsSuccessed = isSuccessed;
        }

        public ReturnMessage(string message, bool isSuccessed, object returnValue)
        {
            this.Message = message;
            this.IsSuccessed = isSuccessed;
            this.ReturnValue = returnValue;
        }

        /// <summary>
        /// Unlike the other constructors, this one calls ToString on actionCode, so a null
        /// actionCode throws here.
        /// </summary>
        public ReturnMessage(string actionCode, string message, bool isSuccessed, object returnValue)
        {
            this.ActionCode = actionCode.ToString();
            this.Message = message;
            this.IsSuccessed = isSuccessed;
            this.ReturnValue = returnValue;
        }
    }
}
