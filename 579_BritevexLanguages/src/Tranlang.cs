/*
 * One entry of a window's language file as GetData builds it: the window id, a control's dotted
 * id, its design-time caption, and its Vietnamese and English translations.
 */
namespace Britevex.Languages
{
    public class Tranlang
    {
        public string form_id { get; set; }

        public string object_id { get; set; }

        public string caption { get; set; }

        public string vcaption { get; set; }

        public string ecaption { get; set; }

        /// <summary>
        /// Starts every field as an empty string rather than null.
        /// </summary>
        public Tranlang()
        {
            form_id = "";
            object_id = "";
            caption = "";
            vcaption = "";
            ecaption = "";
        }

        /// <summary>
        /// Stores the arguments exactly as given, nulls included.
        /// </summary>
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
