/*
 * Holds one tuning option: its title, selectable parameter strings, and current and default
 * selected indices.
 */
using System.Collections.ObjectModel;

namespace HW_OBJ
{
	class TuningVariable
	{
		public int ApplicationID { get; set; }
		public string Title { get; set; }
		public ObservableCollection<string> Parameters { get; set; }
		public int CurrentSelectIndex { get; set; }
		public int DefaultSelectIndex { get; set; }
	}
}
