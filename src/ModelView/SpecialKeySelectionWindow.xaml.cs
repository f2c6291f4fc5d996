/*
 * Lets the user pick one special key from three drop-down lists: numeric keypad, function keys and
 * other keys. Each list starts with a blank entry with HID code 0, and choosing an item in one
 * list resets the other two to that blank entry, so only one list shows a choice. The picked
 * entry's script keyword and HID code are kept in fields. After the window closes, the caller
 * reads them through GetSelectedSpecialKey, whose return value says whether any selection was
 * made.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ObdaRia.Properties;

namespace ObdaRia.ModelView
{
	/// <summary>
	/// SpecialKeySelectionWindow.xaml 的交互逻辑
	/// </summary>
	public partial class SpecialKeySelectionWindow : Window
	{
		/// <summary>
		/// One combo entry: the text shown to the user, the HID code for the key, and the keyword
		/// used for it in scripts. Id is not set by any of the list builders here.
		/// </summary>
		public class ComboData
		{
			public int Id { get; set; }
			public string Display { get; set; }
			public ushort HidCode { get; set; }
			public string ScriptKeyword { get; set; }
		}//class ComboData

		private string _selectedSpecialKeyScriptKeyword;
		private ushort _selectedSpecialKeyHidCode;
		/// <summary>
		/// False until the first selection handler runs, and true from then on, even if the blank
		/// entry is chosen later.
		/// </summary>
		private bool _selected;

		/// <summary>
		/// The keypad codes run from 83 to 99 in display order, with the equals sign at 103.
		/// </summary>
		private List<ComboData> CreateNumpad()
		{
			// Index 0 is the blank entry the other handlers reset to; selecting it records an
			// empty keyword and code 0.
			return new List<ComboData>
			{
				new ComboData { HidCode =   0, Display = "", ScriptKeyword = "" },
				new ComboData { HidCode = 83, Display = Resource.SKNumLock, ScriptKeyword = "NUMLOCK" },
				new ComboData { HidCode = 84, Display = "/", ScriptKeyword = "KP_SLASH" },
				new ComboData { HidCode = 85, Display = "*", ScriptKeyword = "KP_ASTERISK" },
				new ComboData { HidCode = 86, Display = "-", ScriptKeyword = "KP_MINUS" },
				new ComboData { HidCode = 87, Display = "+", ScriptKeyword = "KP_PLUS" },
				new ComboData { HidCode = 88, Display = Resource.SKKpEnter, ScriptKeyword = "KP_ENTER" },
				new ComboData { HidCode = 89, Display = "1", ScriptKeyword = "KP_1" },
				new ComboData { HidCode = 90, Display = "2", ScriptKeyword = "KP_2" },
				new ComboData { HidCode = 91, Display = "3", ScriptKeyword = "KP_3" },
				new ComboData { HidCode = 92, Display = "4", ScriptKeyword = "KP_4" },
				new ComboData { HidCode = 93, Display = "5", ScriptKeyword = "KP_5" },
				new ComboData { HidCode = 94, Display = "6", ScriptKeyword = "KP_6" },
				new ComboData { HidCode = 95, Display = "7", ScriptKeyword = "KP_7" },
				new ComboData { HidCode = 96, Display = "8", ScriptKeyword = "KP_8" },
				new ComboData { HidCode = 97, Display = "9", ScriptKeyword = "KP_9" },
				new ComboData { HidCode = 98, Display = "0", ScriptKeyword = "KP_0" },
				new ComboData { HidCode = 99, Display = ".", ScriptKeyword = "KP_DOT" },
				new ComboData { HidCode = 103, Display = "=", ScriptKeyword = "KP_EQUAL" },
			};
		}//CreateNumpad()

		/// <summary>
		/// The codes run consecutively from 58 for F1 to 69 for F12.
		/// </summary>
		private List<ComboData> CreateFn()
		{
			return new List<ComboData>
			{
				new ComboData { HidCode =   0, Display = "", ScriptKeyword = "" },
				new ComboData { HidCode =  58, Display = "F1", ScriptKeyword = "F1" },
				new ComboData { HidCode =  59, Display = "F2", ScriptKeyword = "F2" },
				new ComboData { HidCode =  60, Display = "F3", ScriptKeyword = "F3" },
				new ComboData { HidCode =  61, Display = "F4", ScriptKeyword = "F4" },
				new ComboData { HidCode =  62, Display = "F5", ScriptKeyword = "F5" },
				new ComboData { HidCode =  63, Display = "F6", ScriptKeyword = "F6" },
				new ComboData { HidCode =  64, Display = "F7", ScriptKeyword = "F7" },
				new ComboData { HidCode =  65, Display = "F8", ScriptKeyword = "F8" },
				new ComboData { HidCode =  66, Display = "F9", ScriptKeyword = "F9" },
				new ComboData { HidCode =  67, Display = "F10", ScriptKeyword = "F10" },
				new ComboData { HidCode =  68, Display = "F11", ScriptKeyword = "F11" },
				new ComboData { HidCode =  69, Display = "F12", ScriptKeyword = "F12" },
			};
		}//CreateFn()

		private List<ComboData> CreateOther()
		{
			// Entries appear in display order, not sorted by HID code.
			return new List<ComboData>
			{
				new ComboData { HidCode =  0, Display = "", ScriptKeyword = "" },
				new ComboData { HidCode = 43, Display = "Tab", ScriptKeyword = "TAB" },
				new ComboData { HidCode = 44, Display = Resource.SKSpace, ScriptKeyword = "SPACE" },
				new ComboData { HidCode = 41, Display = "Esc", ScriptKeyword = "ESC" },
				new ComboData { HidCode = 40, Display = Resource.SKEnter, ScriptKeyword = "ENTER" },
				new ComboData { HidCode = 42, Display = "Backspace", ScriptKeyword = "BACKSPACE" },
				new ComboData { HidCode = 77, Display = "End", ScriptKeyword = "END" },
				new ComboData { HidCode = 75, Display = Resource.SKPageUp, ScriptKeyword = "PAGEUP" },
				new ComboData { HidCode = 78, Display = Resource.SKPageDown, ScriptKeyword = "PAGEDOWN" },
				new ComboData { HidCode = 76, Display = Resource.SKDelete, ScriptKeyword = "DELETE" },
				new ComboData { HidCode = 73, Display = Resource.SKInsert, ScriptKeyword = "INSERT" },
				new ComboData { HidCode = 70, Display = "Print Screen", ScriptKeyword = "PRINTSCREEN" },
				new ComboData { HidCode = 74, Display = "Home", ScriptKeyword = "HOME" },
				new ComboData { HidCode = 82, Display = Resource.ArrowKeyUp,    ScriptKeyword = "UP" },
				new ComboData { HidCode = 81, Display = Resource.ArrowKeyDown, ScriptKeyword = "DOWN" },
				new ComboData { HidCode = 80, Display = Resource.ArrowKeyLeft, ScriptKeyword = "LEFT" },
				new ComboData { HidCode = 79, Display = Resource.ArrowKeyRight, ScriptKeyword = "RIGHT" },
			};
		}//CreateOther()

		/// <summary>
		/// Each combo gets its own freshly built list, so the three never share ComboData objects.
		/// </summary>
		public SpecialKeySelectionWindow()
		{
			InitializeComponent();
			// Insert code required on object creation below this point.
			this._ui_numpad_combo.ItemsSource = CreateNumpad();
			this._ui_fn_combo.ItemsSource = CreateFn();
			this._ui_other_combo.ItemsSource = CreateOther();
		}

		/// <summary>
		/// Overwrites the previous pick, so the last list touched wins.
		/// </summary>
		private void UpdateSelection(ComboData data)
		{
			_selectedSpecialKeyScriptKeyword = data.ScriptKeyword;
			_selectedSpecialKeyHidCode = data.HidCode;
			_selected = true;
		}//UpdateSelection()

		public void Numpad_Selection_Changed(object sender, RoutedEventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			ComboData cmb = comboBox.SelectedItem as ComboData;
			// This handler resets the other lists before recording the pick; the Fn and Other
			// handlers record first and reset afterwards.
			_ui_fn_combo.SelectedIndex = 0;
			_ui_other_combo.SelectedIndex = 0;
			UpdateSelection(cmb);
			// Re-applies the item read on entry, so this list keeps showing the picked entry after
			// the other combos have changed.
			comboBox.SelectedItem = cmb;
		}//Numpad_Selection_Changed()

		public void Fn_Selection_Changed(object sender, RoutedEventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			ComboData cmb = comboBox.SelectedItem as ComboData;
			UpdateSelection (cmb);
			_ui_numpad_combo.SelectedIndex = 0;
			_ui_other_combo.SelectedIndex = 0;
			comboBox.SelectedItem = cmb;
		}//Fn_Selection_Changed()

		public void Other_Selection_Changed(object sender, RoutedEventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			ComboData cmb = comboBox.SelectedItem as ComboData;
			UpdateSelection(cmb);
			_ui_numpad_combo.SelectedIndex = 0;
			_ui_fn_combo.SelectedIndex = 0;
			comboBox.SelectedItem = cmb;
		}//Other_Selection_Changed()

		/// <summary>
		/// Before any selection, ScriptKeyword comes back null, HidCode comes back 0 and the result
		/// is false.
		/// </summary>
		public bool GetSelectedSpecialKey(out string ScriptKeyword, out ushort HidCode)
		{ 
			ScriptKeyword = _selectedSpecialKeyScriptKeyword;
			HidCode = _selectedSpecialKeyHidCode;
			return _selected;
		}//GetSelectedSpecialKey()

		/// <summary>
		/// Closes without touching the stored pick, so the caller reads whatever was selected last.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}//Button_Click()

	}//class SpecialKeySelectionWindow
}//namespace ObdaRia.ModelView
