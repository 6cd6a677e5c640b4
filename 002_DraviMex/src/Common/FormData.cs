/*
 * Key and value pair that FormPostApi sends as one multipart form field.
 */
namespace DraviMex.Common
{
    public class FormData
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }
}
