using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace SmPermissionQs
{
    public class CommunityViewModel : INotifyPropertyChanged
    {
        private List<BookViewModel> _Books;
        /// <summary>
        /// Handlers attach only to the books passed here. A list assigned to Books later is not
        /// subscribed.
        /// </summary>
        public CommunityViewModel(List<BookViewModel> books)
        {
            Books = books;
            foreach (BookViewModel book in books)
            {
                // When a book is checked or unchecked, check to see what the new value of AllBooksAreChecked is.
                book.PropertyChanged += (sender, e) =>
                                        {
                                            if (e.PropertyName == "IsChecked")
                                                OnPropertyChanged("AllBooksAreChecked");
                                        };
            }
        }

        public List<BookViewModel> Books
        {
            get 
            { 
                return _Books; 
            } 
            set 
            { 
                if (value == _Books) 
                    return;
                _Books = value;
                OnPropertyChanged("Books");
            }
        }

        /// <summary>
        /// Tri-state value for an "all" checkbox. It is true or false when every book agrees, and
        /// null when they differ or the list is empty. For example, [true, true] gives true and
        /// [true, false] gives null.
        /// </summary>
        public bool? AllBooksAreChecked
        {
            get
            {
                // intially "checked" to be the same as the first book
                bool? bReturn = null;
                // Books must not be null here.
                for (int i = 0; i < Books.Count; i++)
                {
                    if (i == 0)
                        bReturn = Books[0].IsChecked;
                    else
                    {
                        if (bReturn != Books[i].IsChecked)
                        {
                            // if any book's IsChecked is ever different from the first book, this property should return null (indeterminate)
                            return (bool?)null; // indeterminate
                        }
                    }
                }

                return bReturn;
            }
            set
            {
                // when set is called - based on the user's interaction with the AllBoks checkbox - all of the books should become checked or unchecked based on value
                if (value == null) return;
                foreach (BookViewModel book in Books) book.IsChecked = (bool)value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
