/*
 * Builds a settings dialog at run time from the mixed list in Settings.All: SettingTab entries
 * open tab pages, SettingGroup entries open group boxes, and each Setting gets controls chosen by
 * its Type. Each editing control keeps its Setting in Tag. SelectSetting uses that to find and
 * focus a control, and SaveSettings, run from OK, walks the control tree to write values back to
 * Setting.Value. Layout is computed by hand from running offsets, then the value column is shifted
 * to follow the widest label. List settings are edited in ValueCopy, which replaces Value only on
 * save.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace DraviLia.Settings
{
	/// <summary>
	/// The form is fully built in the constructor. Callers normally use the static Show overloads,
	/// which return the dialog result; Settings change only when OK is pressed.
	/// </summary>
	public class SettingsForm : Form
	{
		//The ToolTip Tooltips collection designates the Tooltips component
		//It is declared here so it can be used in the constructor and other
		//methods
		private ToolTip m_tooltips;
		private System.ComponentModel.IContainer components = null;
		private Label m_designTimeLabel;
		private Button m_ok;
		private Button m_cancel;
		/// <summary>
		/// Shared by every custom control through ListenerAnnounce in AddCustomControl.
		/// </summary>
		private SettingListener m_listener = new SettingListener();

		public SettingsForm()
		{
			// Must run before CreateAllControls, which repositions m_ok and m_cancel and resizes
			// the form around them.
			InitializeComponent();

			Text = DefaultTitle;
			CreateAllControls();
		}
		#region Setting Size Constants
		/// <summary>
		/// These statics are read when a form is built, so changing them affects only forms
		/// constructed afterwards.
		/// </summary>
		public static int DefaultControlWidth = 300;
		public static int DefaultLabelWidth = 125;
		public static int DefaultRowHeight = 20;
		public static int DefaultRowGap = 6;
		public static string DefaultTitle = "Settings Form";
		#endregion

		#region Show
		public static DialogResult Show(IWin32Window owner)
		{
			return Show(owner, null, null);
		}
		public static DialogResult Show(IWin32Window owner, Icon icon)
		{
			return Show(owner, icon, null);
		}
		public static DialogResult Show(IWin32Window owner, object selectedSetting)
		{
			return Show(owner, null, selectedSetting);
		}
		public static DialogResult Show(Icon icon, object selectedSetting)
		{
			return Show(null, icon, selectedSetting);
		}
		public static DialogResult Show(Icon icon)
		{
			return Show(null, icon, null);
		}
		public static DialogResult Show(object selectedSetting)
		{
			return Show(null, null, selectedSetting);
		}
		public static DialogResult Show()
		{
			return Show(null, null, null);
		}
		/// <summary>
		/// All other overloads funnel here. The form is fully built before the selection is
		/// applied, because SelectSetting searches the created controls.
		/// </summary>
		public static DialogResult Show(IWin32Window owner, Icon icon, object selectedSetting)
		{
			SettingsForm frm = new SettingsForm();

			if (icon != null) {
				frm.Icon = icon;
			}

			if (selectedSetting != null) {
				SelectSetting(selectedSetting, frm);
			}

			// Without an owner the dialog is shown unowned. When the owner is a TopMost form, the
			// dialog is made TopMost too, so it is not left behind its owner.
			if (owner == null)
				return frm.ShowDialog();
			else if (owner is Form && ((Form)owner).TopMost)
				frm.TopMost = true;

			return frm.ShowDialog(owner);
		}
		/// <summary>
		/// Breadth-first search for the control whose Tag is the same object as selectedSetting; ==
		/// on object compares references. A Setting matches its editing control (or radio Panel)
		/// and a SettingTab matches its TabPage. Nothing happens when no control matches.
		/// </summary>
		private static void SelectSetting(object selectedSetting, SettingsForm self)
		{
			LinkedList<Control> search = new LinkedList<Control>();
			foreach (Control item in self.Controls) {
				search.AddLast(item);
			}

			Control match = null;
			while (search.Count > 0 && match == null) {
				// On a miss only the head is removed and its children are queued; on a match the
				// loop ends with the match still at the head.
				if (search.First.Value.Tag == selectedSetting) {
					match = search.First.Value;
				} else {
					foreach (Control item in search.First.Value.Controls) {
						search.AddLast(item);
					}
					search.RemoveFirst();
				}
			}

			if (match != null) {
				// Walks up the parents and brings the nearest enclosing tab page to the front, so
				// the control is shown before it takes focus.
				for (Control ctrl = match; ctrl != null; ctrl = ctrl.Parent) {
					if (ctrl is TabPage && ctrl.Parent is TabControl) {
						((TabControl)ctrl.Parent).SelectedTab = (TabPage)ctrl;
						break;
					}
				}

				// A radio group matches on its Panel, so focus goes to the checked RadioButton
				// inside it; if none is checked, nothing is focused.
				if (match is Panel && match.Controls.Count > 0) {
					foreach (Control child in match.Controls) {
						if (child is RadioButton && ((RadioButton)child).Checked) {
							child.Select();
							child.Focus();
							break;
						}
					}
				} else {
					match.Select();
					match.Focus();
				}
			}
		}
		#endregion

		/// <summary>
		/// Creates every control in one pass over Settings.All. curPosition is the next row's top
		/// inside the current container (form, tab page or group box). curMasterPosition is the
		/// next top within the current page, used to place group boxes and size the tab control.
		/// Controls are first placed as if labels were curLabelWidth wide, then shifted once the
		/// widest label is known.
		/// </summary>
		private void CreateAllControls()
		{
			// One accelerator map for the whole form, so no two captions get the same accelerator
			// letter.
			Accelator accel = new Accelator();

			List<object> AllSettings = Settings.All;

			int curRowHeight = DefaultRowHeight;
			int curRowGap = DefaultRowGap;
			int curTextWidth = DefaultControlWidth;
			int curLabelWidth = DefaultLabelWidth;

			int curPosition = curRowGap;
			int curMasterPosition = curRowGap;
			int curTabIndex = 0;
			SuspendLayout();

			//Add an interactive tooltip if any included settings have a tooltip set, you can only have one
			foreach (object item in AllSettings) {
				// m_tooltips stays null unless some Setting has a ToolTip; every later SetToolTip
				// call is guarded by the same ToolTip null check.
				if (item is Setting && ((Setting)item).ToolTip != null) {
					m_tooltips = new ToolTip();
					break;
				}
			}

			#region Add the actual controls
			Control.ControlCollection curCollection = Controls;

			// moveableControls holds the value-column controls that move when labels are
			// equalized; changeableW holds containers whose width changes by the same amount.
			List<Control> moveableControls = new List<Control>();
			List<Control> changeableW = new List<Control>();

			// Set by a hidden group, so the settings after it are skipped until the next tab or
			// visible group.
			bool skipLastSetting = false;
			GroupBox curGroup = null;
			TabPage curTabPage = null;
			TabControl curTabControl = null;

			int maxLabelWidth = 0;
			int maxMasterHeight = 0;
			foreach (object item in AllSettings) {
				if (item is SettingTab) {
					skipLastSetting = false;
					// Only one TabControl is created, and every later SettingTab adds a page to
					// it. With the defaults its width is 125 + 300 + 36 = 461.
					if (curTabControl == null) {
						curTabControl = new TabControl();
						curTabControl.TabIndex = curTabIndex++;
						curTabControl.Top = curMasterPosition;
						curTabControl.Left = curRowGap;
						curTabControl.Width = curLabelWidth + curTextWidth + (curRowGap * 6);
						Controls.Add(curTabControl);
						changeableW.Add(curTabControl);
					}

					// Each page starts its own vertical layout from the top.
					curMasterPosition = curRowGap;
					curPosition = curRowGap;
					curTabPage = new TabPage();
					// Ampersands are stripped from the tab name; tab names are not passed through
					// the Accelator.
					curTabPage.Text = ((SettingTab)item).TabName.Replace("&", "");
					curTabPage.Tag = item;
					curTabControl.Controls.Add(curTabPage);
					curCollection = curTabPage.Controls;
					// Clears the group so settings on the new page do not grow the previous page's
					// group.
					curGroup = null;
				} else if (item is SettingGroup) {
					if (((SettingGroup)item).Hidden) {
						skipLastSetting = true;
					} else {
						skipLastSetting = false;
						curGroup = new GroupBox();
						changeableW.Add(curGroup);
						// Groups that come before any tab sit directly on the form.
						if (curTabPage == null)
							this.Controls.Add(curGroup);
						else
							curTabPage.Controls.Add(curGroup);
						curGroup.TabIndex = curTabIndex++;
						curGroup.Text = ((SettingGroup)item).GroupName;
						curGroup.Top = curMasterPosition;
						curGroup.Left = curRowGap;
						// With the defaults a group is 125 + 300 + 18 = 443 wide and starts 6 * 2
						// + 13 = 25 high, with its first row 19 down.
						curGroup.Width = curLabelWidth + curTextWidth + (curRowGap * 3);
						curGroup.Height = ((curRowGap * 2) + 13);
						curPosition = 13 + curRowGap;
						// curMasterPosition moves past the empty group now. Each row later adds
						// the same amount to both the group height and curMasterPosition, keeping
						// the next group below this one.
						curMasterPosition = curMasterPosition + curGroup.Height + curRowGap;
						curCollection = curGroup.Controls;
					}
				} else if (item is Setting && !skipLastSetting) {
					if (curGroup != null) {
						// Reserves one standard row (20 + 6 with defaults) in the group; builders
						// for taller controls swap the 20 for their own height.
						curGroup.Height += curRowHeight + curRowGap;
					}
					Setting cur = (Setting)item;
					// Each builder appends to curCollection and advances curPosition and
					// curMasterPosition by the height it used.
					switch (cur.Type) {
						case SettingTypes.Boolean:
							AddCheckBox(curRowHeight, curRowGap, curLabelWidth, ref curPosition, ref curMasterPosition, curCollection, cur, ref moveableControls, ref curTabIndex, ref accel);
							break;
						case SettingTypes.RadioGroup:
							AddRadioGroup(ref curGroup, curRowHeight, curRowGap, curLabelWidth, curTextWidth, ref curPosition, ref curMasterPosition, curCollection, cur, ref maxLabelWidth, ref moveableControls, ref curTabIndex, ref accel);
							break;
						case SettingTypes.Combo:
							AddComboBox(curRowHeight, curRowGap, curLabelWidth, curTextWidth, ref curPosition, ref curMasterPosition, curCollection, cur, ref maxLabelWidth, ref moveableControls, ref curTabIndex, ref accel);
							break;
						case SettingTypes.CustomControl:
							AddCustomControl(ref curGroup, curRowHeight, curRowGap, curLabelWidth, curTextWidth, ref curPosition, ref curMasterPosition, curCollection, cur, ref maxLabelWidth, ref moveableControls, ref curTabIndex, ref accel);
							break;
						case SettingTypes.ListOfStrings:
							AddListBox(ref curGroup, curRowHeight, curRowGap, curLabelWidth, curTextWidth, ref curPosition, ref curMasterPosition, curCollection, cur, ref maxLabelWidth, ref moveableControls, ref curTabIndex, ref accel);
							break;
						case SettingTypes.Text:
						case SettingTypes.Hexadecimal:
						case SettingTypes.Integer:
						case SettingTypes.File:
						case SettingTypes.Directory:
						case SettingTypes.Password:
						case SettingTypes.ReadOnlyText:
							AddTextBox(curRowHeight, curRowGap, curLabelWidth, curTextWidth, ref curPosition, ref curMasterPosition, curCollection, cur, ref maxLabelWidth, ref moveableControls, ref curTabIndex, ref accel);
							break;
						// Internal types get no control, so no control carries these Settings and
						// SaveSettings never writes them.
						case SettingTypes.InternalText:
						case SettingTypes.InternalInteger:
						case SettingTypes.InternalBoolean:
							break;
						default:
							// Any SettingTypes value not listed stops form construction with an
							// exception.
							throw new Exception("Unknown value type for a setting");
					}
					// Every page restarts curMasterPosition at the top, so the maximum over all
					// settings is the tallest page, which sizes the shared TabControl.
					if (curTabControl != null)
						maxMasterHeight = Math.Max(maxMasterHeight, curMasterPosition);
				}
			}
			if (curTabControl != null) {
				//To make sure that controls are safe, extend all TabControls to the max size
				curTabControl.Height = 26 + maxMasterHeight; //26 = tab header
				// Without tabs, curMasterPosition already lies below the last control, and the
				// buttons go there.
				curMasterPosition = curTabControl.Bottom + curRowGap;
			}
			#endregion

			#region Make all labels the same size
			// Shifts by the gap between the assumed and the widest label. With curLabelWidth 125
			// and a widest label of 80, each control moves 45 left and each container loses 45 in
			// width. A label wider than 125 gives a negative gap, which moves controls right and
			// widens containers.
			foreach (Control item in moveableControls) {
				item.Left -= curLabelWidth - maxLabelWidth;
			}
			foreach (Control item in changeableW) {
				item.Width -= curLabelWidth - maxLabelWidth;
			}
			// From here the button positions and the form width use the real label width.
			curLabelWidth = maxLabelWidth;
			#endregion

			#region Add Buttons
			// Right-aligns the buttons to the content edge. With label width 125, OK's left is
			// (300 + 125 + 24) - (75 + 75 + 6) = 293, and Cancel runs from 293 + 75 + 6 = 374 to
			// 449.
			m_ok.TabIndex = curTabIndex++;
			m_ok.Left = ((curTextWidth + curLabelWidth + (curRowGap * 4)) - (m_ok.Width + m_cancel.Width + curRowGap));
			m_ok.Top = curMasterPosition;

			m_cancel.TabIndex =  curTabIndex++;
			m_cancel.Left = m_ok.Right + (curRowGap);
			m_cancel.Top = m_ok.Top;

			// The TabControl's right edge is 18 further out than a form-level group's, so the
			// buttons move 18 to line up with it.
			if (curTabPage != null)
			{
				m_ok.Left += curRowGap * 3;
				m_cancel.Left += curRowGap * 3;
			}

			// Leaves one gap right of and below Cancel, e.g. 449 + 6 = 455 wide without tabs.
			ClientSize = new Size(m_cancel.Right + curRowGap, m_cancel.Bottom + curRowGap);
			#endregion

			ResumeLayout();
		}

		#region Add Controls
		/// <summary>
		/// Builds the ListOfStrings editor: a four-row ListView with New and Delete buttons. Edits
		/// go to cur.ValueCopy, a fresh copy of the list in Value, so Cancel leaves Value unchanged
		/// and SaveSettings installs the copy. Every handler below keeps ListView items and
		/// ValueCopy entries index-aligned.
		/// </summary>
		private void AddListBox(ref GroupBox curGroup, int rowHeight, int rowGap, int labelWidth, int textWidth, ref int curPos, ref int curMasterPos, Control.ControlCollection curCollection, Setting cur, ref int maxLabelWidth, ref List<Control> moveableControls, ref int tabIndex, ref Accelator accelator)
		{
			int buttonWidth = 60;
			int controlHeight = rowHeight * 4;
			// The caller already reserved one standard row in the group; this swaps it for the
			// list height, removing 20 and adding 80 with defaults.
			if (curGroup != null) {
				curGroup.Height -= rowHeight;
				curGroup.Height += controlHeight;
			}

			cur.ValueCopy = new List<string>();
			if (cur.Value != null) {
				foreach (string item in (List<string>)cur.Value) {
					((List<string>)cur.ValueCopy).Add(item);
				}
			}

			Label lbl = new Label();
			curCollection.Add(lbl);
			lbl.TabIndex = tabIndex++;
			lbl.Text = accelator.MakeAccel(cur.Desc) + ":";
			lbl.Top = curPos;
			lbl.Left = rowGap;
			lbl.AutoSize = true;
			// Centers the label on the row using its auto-sized height; a label 13 high in a 20
			// row moves down (20 - 13) / 2 = 3.
			lbl.Top += (rowHeight - lbl.Height) / 2;
			// The widest label on any page decides the final shift in CreateAllControls.
			maxLabelWidth = Math.Max(maxLabelWidth, lbl.Width);

			ListView list = new ListView();
			moveableControls.Add(list);
			curCollection.Add(list);
			list.TabIndex = tabIndex++;
			list.Top = curPos;
			list.Left = rowGap + rowGap + labelWidth;
			// With defaults the list is 300 - 66 = 234 wide, so the 60-wide buttons placed 6 to
			// its right end at the same edge as a full-width control.
			list.Width = textWidth - (buttonWidth + rowGap);
			list.Height = controlHeight;
			// Tag links back to the Setting, which the edit handlers and SaveSettings read.
			list.Tag = cur;
			list.LabelEdit = true;
			list.FullRowSelect = true;
			list.View = View.Details;
			// A single headerless column in Details view gives a plain-looking list that still
			// allows full-row selection and in-place label editing.
			list.HeaderStyle = ColumnHeaderStyle.None;

			list.Columns.Clear();
			list.Columns.Add("");

			list.KeyDown += new KeyEventHandler(ListView_KeyDown);
			list.AfterLabelEdit += new LabelEditEventHandler(ListView_AfterLabelEdit);

			foreach (string item in (List<string>)cur.ValueCopy) {
				list.Items.Add(item);
			}
			list.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);

			Button newBtn = new Button();
			List<Button> btns = new List<Button>();
			btns.Add(newBtn);
			moveableControls.Add(newBtn);
			curCollection.Add(newBtn);
			newBtn.TabIndex = tabIndex++;
			newBtn.Text = "New";
			// The buttons carry the ListView in Tag, not the Setting, so SaveSettings passes over
			// them.
			newBtn.Tag = list;
			newBtn.Width = buttonWidth;
			newBtn.Height = 22;
			newBtn.Left = list.Right + rowGap;
			newBtn.Top = list.Top;
			newBtn.Click += new EventHandler(ListBoxNew_Click);

			Button delBtn = new Button();
			btns.Add(delBtn);
			moveableControls.Add(delBtn);
			curCollection.Add(delBtn);
			delBtn.TabIndex = tabIndex++;
			delBtn.Text = "Delete";
			delBtn.Tag = list;
			delBtn.Width = buttonWidth;
			delBtn.Height = 22;
			delBtn.Left = list.Right + rowGap;
			// Stacks Delete under the button added before it in btns.
			delBtn.Top = btns[btns.Count - 2].Bottom + rowGap;
			delBtn.Click += new EventHandler(ListBoxDelete_Click);

			if (cur.ToolTip != null) {
				m_tooltips.SetToolTip(list, cur.ToolTip);
				m_tooltips.SetToolTip(lbl, cur.ToolTip);
				foreach (Button item in btns) {
					m_tooltips.SetToolTip(item, cur.ToolTip);
				}
			}

			curPos += controlHeight + rowGap;
			curMasterPos += controlHeight + rowGap;
		}
		/// <summary>
		/// Fits the single column to its widest item text.
		/// </summary>
		void ListView_ResizeColumn(ListView self)
		{
			self.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
		}

		/// <summary>
		/// Writes the edited text into ValueCopy at the same index; e.Label is null when the edit
		/// is cancelled, so the entry stays as it was. The column resize is posted with BeginInvoke
		/// because the new text reaches the item only after this handler returns.
		/// </summary>
		void ListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			ListView self = (ListView)sender;
			Setting setting = (Setting)self.Tag;
			List<string> list = (List<string>)setting.ValueCopy;
			if (e.Label != null)
				list[e.Item] = e.Label;
			this.BeginInvoke(new ListViewDelegate(ListView_ResizeColumn), new object[] {self});
		}

		void ListView_KeyDown(object sender, KeyEventArgs e)
		{
			ListView self = (ListView)sender;
			// F2 starts in-place editing, but only when exactly one item is selected.
			if (e.KeyCode == Keys.F2 && self.SelectedItems.Count == 1) {
				self.SelectedItems[0].BeginEdit();
			}
		}

		void ListBoxDelete_Click(object sender, EventArgs e)
		{
			ListView list = (ListView)((Button)sender).Tag;
			Setting setting = (Setting)list.Tag;
			List<string> content = (List<string>)setting.ValueCopy;
			// Removes the index from ValueCopy first and from the ListView second, so both reads
			// of SelectedIndices[0] see the same selection.
			if (list.SelectedIndices.Count == 1) {
				content.RemoveAt(list.SelectedIndices[0]);
				list.Items.RemoveAt(list.SelectedIndices[0]);
			}
		}

		void ListBoxNew_Click(object sender, EventArgs e)
		{
			ListView list = (ListView)((Button)sender).Tag;
			Setting setting = (Setting)list.Tag;
			List<string> content = (List<string>)setting.ValueCopy;
			// An empty entry is added to both lists and opened for editing; if the edit is
			// cancelled, the empty string stays.
			content.Add("");
			list.Items.Add("");
			list.Items[list.Items.Count - 1].BeginEdit();
		}

		/// <summary>
		/// Builds a label plus a one-line editor for text-like types. Integer settings with
		/// MinMaxSet get a NumericUpDown bounded by MinValue and MaxValue; all others get a
		/// TextBox, which is adjusted below by Type. The value is shown through Text as
		/// Value.ToString(), or empty when Value is null.
		/// </summary>
		private void AddTextBox(int rowHeight, int rowGap, int labelWidth, int textWidth, ref int curPos, ref int curMasterPos, Control.ControlCollection curCollection, Setting cur, ref int maxLabelWidth, ref List<Control> moveableControls, ref int tabIndex, ref Accelator accelator)
		{
			//add a label to this
			Label lbl = new Label();
			Control ctrl;
			if (cur.Type == SettingTypes.Integer && cur.MinMaxSet) {
				NumericUpDown num = new NumericUpDown();
				num.Minimum = cur.MinValue;
				num.Maximum = cur.MaxValue;
				ctrl = num;
			} else {
				ctrl = new TextBox();
			}

			moveableControls.Add(ctrl);
			curCollection.Add(lbl);
			curCollection.Add(ctrl);
			lbl.TabIndex = tabIndex++;
			lbl.Text = accelator.MakeAccel(cur.Desc) + ":";
			lbl.Top = curPos;
			lbl.Left = rowGap;
			lbl.AutoSize = true;
			lbl.Top += (rowHeight - lbl.Height) / 2;
			maxLabelWidth = Math.Max(maxLabelWidth, lbl.Width);

			ctrl.TabIndex = tabIndex++;
			ctrl.Text = (cur.Value == null) ? "" : cur.Value.ToString();
			ctrl.Top = curPos;
			ctrl.Left = rowGap + rowGap + labelWidth;
			ctrl.Width = textWidth;
			ctrl.Height = rowHeight;
			ctrl.Tag = cur;

			if (cur.ToolTip != null) {
				m_tooltips.SetToolTip(ctrl, cur.ToolTip);
				m_tooltips.SetToolTip(lbl, cur.ToolTip);
			}

			switch (cur.Type) {
				case SettingTypes.Password:
					// The type checks keep each cast valid whichever control was created above.
					if (ctrl is TextBox) {
						((TextBox)ctrl).UseSystemPasswordChar = true;
					}
					break;
				case SettingTypes.File:
				case SettingTypes.Directory:
					if (ctrl is TextBox) {
						((TextBox)ctrl).AutoCompleteMode = AutoCompleteMode.Suggest;
						if (cur.Type == SettingTypes.Directory) {
							((TextBox)ctrl).AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
						} else {
							((TextBox)ctrl).AutoCompleteSource = AutoCompleteSource.FileSystem;
						}
					}
					// The browse button takes its width out of the editor. At height 20 it is 30
					// wide, the editor loses 36, and the button ends where a full-width editor
					// would. Its Tag holds the editor so the click handler can read and write the
					// path.
					Button browse = new Button();
					moveableControls.Add(browse);
					curCollection.Add(browse);
					browse.TabIndex = tabIndex++;
					browse.Top = ctrl.Top;
					browse.Height = ctrl.Height;
					browse.Width = (int)(ctrl.Height * 1.5);
					browse.Text = "...";
					browse.Tag = ctrl;
					ctrl.Width -= browse.Width + rowGap;
					browse.Left = ctrl.Right + rowGap;
					if (cur.Type == SettingTypes.Directory) {
						browse.Click += new EventHandler(DirectoryButton_Click);
					} else {
						browse.Click += new EventHandler(FileButton_Click);
					}
					break;
				case SettingTypes.ReadOnlyText:
					if (ctrl is TextBox) {
						((TextBox)ctrl).ReadOnly = true;
					}
					break;
			}
			
			curPos = curPos + (rowHeight + rowGap);
			curMasterPos = curMasterPos + (rowHeight + rowGap);
		}

		/// <summary>
		/// Builds a drop-down list that accepts only the entries in ListValues.
		/// </summary>
		private void AddComboBox(int rowHeight, int rowGap, int labelWidth, int textWidth, ref int curPos, ref int curMasterPos, Control.ControlCollection curCollection, Setting cur, ref int maxLabelWidth, ref List<Control> moveableControls, ref int tabIndex, ref Accelator accelator)
		{
			//add a label to this
			Label lbl = new Label();
			ComboBox cbo = new ComboBox();
			moveableControls.Add(cbo);
			curCollection.Add(lbl);
			curCollection.Add(cbo);
			lbl.TabIndex = tabIndex++;
			lbl.Text = accelator.MakeAccel(cur.Desc) + ":";
			lbl.Top = curPos;
			lbl.Left = rowGap;
			lbl.AutoSize = true;
			lbl.Top += (rowHeight - lbl.Height) / 2;
			maxLabelWidth = Math.Max(maxLabelWidth, lbl.Width);

			cbo.TabIndex = tabIndex++;
			cbo.DropDownStyle = ComboBoxStyle.DropDownList;
			cbo.Top = curPos;
			cbo.Left = rowGap + rowGap + labelWidth;
			cbo.Width = textWidth;
			cbo.Height = rowHeight;
			cbo.Tag = cur;

			if (cur.ToolTip != null) {
				m_tooltips.SetToolTip(cbo, cur.ToolTip);
				m_tooltips.SetToolTip(lbl, cur.ToolTip);
			}

			// Selects the entry equal to Value, ignoring case. The last match wins, and the first
			// entry is selected when none matches.
			int index = 0;
			foreach (string item in cur.ListValues) {
				cbo.Items.Add(item);
				if (item.ToLower() == cur.Value.ToString().ToLower()) {
					index = cbo.Items.Count - 1;
				}
			}
			cbo.SelectedIndex = index;

			curPos += rowHeight + rowGap;
			curMasterPos += rowHeight + rowGap;
		}
		/// <summary>
		/// Builds a radio group: a Panel in the value column holds one RadioButton per entry in
		/// ListValues, stacked from the top. The Panel and every button carry the Setting in Tag;
		/// SaveSettings skips the Panel and reads the checked button.
		/// </summary>
		private void AddRadioGroup(ref GroupBox curGroup, int rowHeight, int rowGap, int labelWidth, int textWidth, ref int curPos, ref int curMasterPos, Control.ControlCollection curCollection, Setting cur, ref int maxLabelWidth, ref List<Control> moveableControls, ref int tabIndex, ref Accelator accelator)
		{
			Label lbl = new Label();
			Panel pnl = new Panel();
			List<RadioButton> btns = new List<RadioButton>();
			curCollection.Add(pnl);
			curCollection.Add(lbl);
			moveableControls.Add(pnl);
			lbl.TabIndex = tabIndex++;
			lbl.Text = accelator.MakeAccel(cur.Desc) + ":";
			lbl.Top = curPos;
			lbl.Left = rowGap;
			lbl.AutoSize = true;
			lbl.Top += (rowHeight - lbl.Height) / 2;

			pnl.Tag = cur;
			pnl.TabIndex = tabIndex++;
			pnl.Top = curPos;
			pnl.Left = rowGap + rowGap + labelWidth;
			pnl.Width = textWidth;
			pnl.Height = rowHeight;
			maxLabelWidth = Math.Max(maxLabelWidth, lbl.Width);

			if (cur.ToolTip != null) {
				m_tooltips.SetToolTip(lbl, cur.ToolTip);
			}

			foreach (string item in cur.ListValues) {
				RadioButton rdo = new RadioButton();
				btns.Add(rdo);
				if (cur.ToolTip != null) {
					m_tooltips.SetToolTip(rdo, cur.ToolTip);
				}
				pnl.Controls.Add(rdo);
				rdo.AutoSize = true;
				rdo.TabIndex = tabIndex++;
				rdo.Top = 0;
				if (btns.Count > 1)
					rdo.Top = btns[btns.Count - 2].Bottom;
				rdo.Left = 0;
				rdo.Width = textWidth;
				rdo.Tag = cur;
				rdo.Text = item;
				pnl.Height = rdo.Bottom;
				// The button whose text equals Value, ignoring case, starts checked. With no match
				// none is checked, and saving then leaves Value unchanged.
				if (item.ToLower() == cur.Value.ToString().ToLower()) {
					rdo.Checked = true;
				}
			}

			if (curGroup != null) {
				curGroup.Height -= rowHeight;
			}
			// The row is at least one standard row high. A panel 51 high gives a 51 row, which
			// replaces the 20 the caller reserved in the group.
			rowHeight = Math.Max(rowHeight, pnl.Height);
			if (curGroup != null) {
				curGroup.Height += rowHeight;
			}

			curPos += rowHeight + rowGap;
			curMasterPos += rowHeight + rowGap;
		}
		/// <summary>
		/// A checkbox has no separate label: the description with its accelerator becomes the
		/// checkbox text in the value column, so maxLabelWidth is not touched.
		/// </summary>
		private void AddCheckBox(int rowHeight, int rowGap, int labelWidth, ref int curPos, ref int curMasterPos, Control.ControlCollection curCollection, Setting cur, ref List<Control> moveableControls, ref int tabIndex, ref Accelator accelator)
		{
			CheckBox chk = new CheckBox();
			moveableControls.Add(chk);
			curCollection.Add(chk);
			chk.TabIndex = tabIndex++;
			chk.Text = accelator.MakeAccel(cur.Desc);
			chk.Top = curPos;
			chk.Left = rowGap + rowGap + labelWidth;
			chk.Height = rowHeight;
			chk.AutoSize = true;
			chk.Tag = cur;

			if (cur.ToolTip != null) {
				m_tooltips.SetToolTip(chk, cur.ToolTip);
			}

			// A null Value shows unchecked; any other Value is cast to bool.
			if (cur.Value != null && (bool)cur.Value)
				chk.Checked = true;

			curPos += rowHeight + rowGap;
			curMasterPos += rowHeight + rowGap;
		}
		/// <summary>
		/// Hosts a control defined by the Setting. cur.ControlType is created through its public
		/// parameterless constructor, must implement SettingControl and derive from UserControl,
		/// and receives its setting name and the shared m_listener. GetDesiredHeight sets its
		/// height, replacing the standard row reserved in the group. Value goes to Deserialize only
		/// when it is a byte array; otherwise Deserialize gets null.
		/// </summary>
		private void AddCustomControl(ref GroupBox curGroup, int rowHeight, int rowGap, int labelWidth, int textWidth, ref int curPos, ref int curMasterPos, Control.ControlCollection curCollection, Setting cur, ref int maxLabelWidth, ref List<Control> moveableControls, ref int tabIndex, ref Accelator accelator)
		{
			if (curGroup != null) {
				curGroup.Height -= rowHeight;
			}

			//add a label to this
			Label lbl = new Label();
			SettingControl vCtrl;
			UserControl ctrl;
			int itemHeight;
			curCollection.Add(lbl);
			lbl.TabIndex = tabIndex++;
			lbl.Text = accelator.MakeAccel(cur.Desc) + ":";
			lbl.Top = curPos;
			lbl.Left = rowGap;
			lbl.AutoSize = true;
			lbl.Top += (rowHeight - lbl.Height) / 2;

			maxLabelWidth = Math.Max(maxLabelWidth, lbl.Width);

			vCtrl=(SettingControl)cur.ControlType.GetConstructor(Type.EmptyTypes).Invoke(new object[] { });
			vCtrl.ListenerAnnounce(cur.Name,m_listener);
			ctrl = (UserControl)vCtrl;

			moveableControls.Add(ctrl);
			curCollection.Add(ctrl);
			ctrl.TabIndex = tabIndex++;
			ctrl.Top = curPos;
			ctrl.Left = rowGap + rowGap + labelWidth;
			ctrl.Width = textWidth;
			itemHeight = vCtrl.GetDesiredHeight(cur.Name);
			ctrl.Height = itemHeight;

			if (curGroup != null) {
				curGroup.Height += itemHeight;
			}

			ctrl.Tag = cur;

			if (cur.Value != null && cur.Value is byte[]) {
				vCtrl.Deserialize(cur.Name,(byte[])cur.Value);
			} else {
				vCtrl.Deserialize(cur.Name,null);
			}
			if (cur.ToolTip != null) {
				m_tooltips.SetToolTip(ctrl, cur.ToolTip);
				m_tooltips.SetToolTip(lbl, cur.ToolTip);
			}

			curPos = curPos + (itemHeight + rowGap);
			curMasterPos = curMasterPos + (itemHeight + rowGap);
		}
		#endregion

		#region Saving Logic
		/// <summary>
		/// Opens the folder picker at the path already typed; the Tag set in AddTextBox is the
		/// TextBox to update. Cancelling leaves the text unchanged.
		/// </summary>
		void DirectoryButton_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog frm = new FolderBrowserDialog();
			frm.SelectedPath = ((TextBox)((Control)sender).Tag).Text;
			frm.ShowNewFolderButton = true;
			if (frm.ShowDialog() == DialogResult.OK) {
				((TextBox)((Control)sender).Tag).Text = frm.SelectedPath;
			}
		}

		void FileButton_Click(object sender, EventArgs e)
		{
			OpenFileDialog frm = new OpenFileDialog();
			frm.Filter = "All files (*)|*";
			// Only OK copies the chosen file name into the TextBox held in the button's Tag.
			if (frm.ShowDialog() == DialogResult.OK) {
				((TextBox)((Control)sender).Tag).Text = frm.FileName;
			}
		}

		/// <summary>
		/// Breadth-first walk over every control, including those on tab pages not in front,
		/// writing each control's value into the Setting in its Tag. A null value means nothing is
		/// written, which is how unchecked radio buttons and the radio Panel leave Value alone.
		/// </summary>
		private void SaveSettings()
		{
			List<Control> search = new List<Control>();
			search.Add(this);
			while (search.Count > 0) {
				Control item = search[0];
				search.RemoveAt(0);
				// Children are queued before the Tag check, so a container tagged with a Setting,
				// such as a radio Panel, is still searched.
				foreach (Control childItem in item.Controls) {
					search.Add(childItem);
				}
				if (item.Tag is Setting) {
					Setting set = (Setting)item.Tag;
					object value = null;
					// SettingControl is tested first, so a custom control is serialized rather
					// than read through Text.
					if (item is SettingControl) {
						value = ((SettingControl)item).Serialize(set.Name);
					} else if (item is CheckBox) {
						value = ((CheckBox)item).Checked;
					} else if (item is RadioButton) {
						if (((RadioButton)item).Checked)
							value = item.Text;
					} else if (item is Panel) {
						//no settings needed, as a radiobutton will set it
					} else {
						value = item.Text;
					}

					if (value != null) {
						if (set.Type == SettingTypes.Integer) {
							//This may not be in valid format!
							int tempNum = 0;
							// Text that fails to parse is stored as 0; "12a" becomes 0.
							int.TryParse((string)value, out tempNum);
							value = tempNum;
							set.Value = value;
						} else if (set.Type == SettingTypes.ListOfStrings) {
							//For this, the output will always be a list of strings.
							set.Value = set.ValueCopy;
							// For lists, the ListView's Text only gets past the null check. Value
							// takes the ValueCopy the handlers kept up to date, and the copy is
							// then released.
							set.ValueCopy = null;
						} else {
							set.Value = value;
						}
					}
				}
			}
		}
		#endregion

		#region Control Handlers
		private void m_cancel_Click(object sender, EventArgs e)
		{
			// m_cancel's DialogResult is Cancel, so Show reports Cancel and nothing is written
			// back.
			Close();
		}

		private void m_ok_Click(object sender, EventArgs e)
		{
			// Settings are written before the form closes; m_ok's DialogResult makes Show return
			// OK.
			SaveSettings();
			Close();
		}
		#endregion

		/// <summary>
		/// Hands out keyboard accelerators. For each string it puts '&amp;' before the first letter
		/// A–Z, ignoring case, that no earlier string has taken. "Name" gives "&amp;Name", then
		/// "Number" gives "N&amp;umber". A string with no free letter comes back unchanged.
		/// </summary>
		public class Accelator
		{
			private Dictionary<char, bool> m_accels;
			public string MakeAccel(string value)
			{
				// The A–Z table is built on first use, with all 26 letters free.
				if (m_accels == null) {
					m_accels = new Dictionary<char, bool>();
					for (int i = 0; i < ('Z' - 'A') + 1; i++) {
						m_accels.Add((char)(i + 'A'), false);
					}
				}

				for (int i = 0; i < value.Length; i++) {
					if (value.ToUpper()[i] >= 'A' && value.ToUpper()[i] <= 'Z' && !m_accels[value.ToUpper()[i]]) {
						m_accels[value.ToUpper()[i]] = true;
						value = value.Substring(0, i) + "&" + value.Substring(i);
						break;
					}
				}
				return value;
			}
		}

		#region Utility Functions
		/// <summary>
		/// Signature used to post ListView_ResizeColumn through BeginInvoke.
		/// </summary>
		private delegate void ListViewDelegate(ListView self);
		#endregion

		#region Windows Form Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer defaults: OK and Cancel are the form's Accept and Cancel buttons, so Enter and
		/// Escape trigger them. CreateAllControls replaces their positions and the client size.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_designTimeLabel = new Label();
			this.m_ok = new Button();
			this.m_cancel = new Button();
			this.SuspendLayout();
			// 
			// m_designTimeLabel
			// 
			this.m_designTimeLabel.AutoSize = true;
			this.m_designTimeLabel.Location = new Point(31, 52);
			this.m_designTimeLabel.Name = "m_designTimeLabel";
			this.m_designTimeLabel.Size = new Size(224, 13);
			this.m_designTimeLabel.TabIndex = 0;
			this.m_designTimeLabel.Text = "(All controls for this form are added at run time)";
			this.m_designTimeLabel.Visible = false;
			// 
			// m_ok
			// 
			this.m_ok.DialogResult = DialogResult.OK;
			this.m_ok.Location = new Point(116, 121);
			this.m_ok.Name = "m_ok";
			this.m_ok.Size = new Size(75, 23);
			this.m_ok.TabIndex = 1;
			this.m_ok.Text = "OK";
			this.m_ok.UseVisualStyleBackColor = true;
			this.m_ok.Click += new EventHandler(this.m_ok_Click);
			// 
			// m_cancel
			// 
			this.m_cancel.DialogResult = DialogResult.Cancel;
			this.m_cancel.Location = new Point(197, 121);
			this.m_cancel.Name = "m_cancel";
			this.m_cancel.Size = new Size(75, 23);
			this.m_cancel.TabIndex = 2;
			this.m_cancel.Text = "Cancel";
			this.m_cancel.UseVisualStyleBackColor = true;
			this.m_cancel.Click += new EventHandler(this.m_cancel_Click);
			// 
			// SettingsForm
			// 
			this.AcceptButton = this.m_ok;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.m_cancel;
			this.ClientSize = new Size(284, 163);
			this.Controls.Add(this.m_cancel);
			this.Controls.Add(this.m_ok);
			this.Controls.Add(this.m_designTimeLabel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Settings Form";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
