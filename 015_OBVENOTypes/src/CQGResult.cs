/*
 * Response for a JSON call whose Result carries a login, password and message; each of these
 * string fields starts empty, not null.
 */
namespace OBVENO.Types
{
    public class CQGResponse : JsonBaseResponse
    {
        private CQGResult _result;

        public CQGResult Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
            }
        }
    }

    public class CQGResult
    {
        public string Login = string.Empty;

        public string Password = string.Empty;

        public string Message = string.Empty;
    }
}
