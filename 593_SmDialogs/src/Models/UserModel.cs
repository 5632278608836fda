/*
 * Maps a userinfo row's user_id, user_name and comment onto a checkable item and lets callers read
 * or write those fields by name.
 */
using System;

namespace SmDialogs.Models
{
    public class UserModel : ModelDataItem
    {
        #region [General]

        public string User_id { get; set; }

        public string User_name { get; set; }

        public string Comment { get; set; }

        public UserModel()
        {
        }

        /// <summary>
        /// Only records the owner; the caller still has to add the item to that collection, as the
        /// dialog's loader does.
        /// </summary>
        public UserModel(ModelDataCollection owner, string user, string name, string comment)
        {
            this.Owner = owner;
            User_id = user;
            User_name = name;
            Comment = comment;
        }

        protected override string GetValue(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName)) return string.Empty;
            // Names are matched after trimming and lowercasing, so "User_name" and " USER_NAME "
            // both reach User_name; unknown names fall through to the base, which returns an empty
            // string.
            propertyName = propertyName.Trim().ToLower();
            switch (propertyName)
            {
                case "user_id":
                    return User_id;
                case "user_name":
                    return User_name;
                case "comment":
                    return Comment;
            }
            return base.GetValue(propertyName);
        }

        protected override void SetValue(string propertyName, string value)
        {
            if (string.IsNullOrEmpty(propertyName)) return;
            propertyName = propertyName.Trim().ToLower();
            switch (propertyName)
            {
                case "user_id":
                    User_id = value;
                    break;
                case "user_name":
                    User_name = value;
                    break;
                case "comment":
                    Comment = value;
                    break;
            }
            // Unknown names are ignored, and no change notification is raised for the written
            // field.
            base.SetValue(propertyName, value);
        }
        #endregion
    }
}
