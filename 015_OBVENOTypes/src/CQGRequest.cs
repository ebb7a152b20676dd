/*
 * Request body for a JSON call whose Params carry first name, last name and email.
 */
namespace OBVENO.Types
{
    public class CQGRequest : JsonBaseRequest
    {
        private CQGRequestParam _params;

        public CQGRequestParam Params
        {
            get
            {
                return _params;
            }
            set
            {
                _params = value;
            }
        }
    }
}
