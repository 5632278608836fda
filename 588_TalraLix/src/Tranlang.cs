/*
 * Holds one translation row: the form it belongs to, the control id, the design-time caption, and
 * the Vietnamese and English texts. The parameterless constructor sets every field to an empty
 * string rather than null.
 */
namespace TalraLix
{
    public class Tranlang
    {
        public string form_id { get; set; }
        public string object_id { get; set; }
        public string caption { get; set; }
        public string vcaption { get; set; }
        public string ecaption { get; set; }

        public Tranlang()
        {
            form_id = "";
            object_id = "";
            caption = "";
            vcaption = "";
            ecaption = "";
        }
        public Tranlang(string formId, string objectId, string caption, string vCaption, string eCaption)

        {
            form_id = formId;
            object_id = objectId;
            this.caption = caption;
            vcaption = vCaption;
            ecaption = eCaption;
        }
    }
}
