/*
 * Plain data holder for an ID, a title, a list of string options and two indices.
 */
using System.Collections.ObjectModel;

namespace HW_OBJ
{
    class TuningVariable
    {
        public int ApplicationID { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// ObservableCollection notifies listeners when items are added, removed or replaced.
        /// </summary>
        public ObservableCollection<string> Parameters { get; set; }
        public int CurrentSelectIndex { get; set; }
        public int DefaultSelectIndex { get; set; }
    }
}
