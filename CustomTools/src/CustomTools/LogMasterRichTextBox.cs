/*
 * Shows four kinds of log output (events, errors, raw data and event data) as coloured text in a
 * rich text box, and can also write each kind to a per-day text file. Each add method checks a
 * Show flag before drawing through addColorText and a Log flag before writing through
 * AppendToLogFile. addColorText trims the box once it passes the line limit. Checkbox handlers,
 * the upper-case properties and setupLoggingCheckBoxes keep the flags and the settings-panel
 * checkboxes equal, and serializeTool and DeSerialize turn the panel into a comma-separated string
 * and back. The toolbar formats the selection, loads and saves files, and redraws the box from
 * TextBuffer in several views. One of those views sends the buffer through processInputString,
 * which parses CSI escape sequences and overwrites screen cells at insertIndex.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Utils;

namespace CustomTools
{

	/// <summary>
	/// Log viewer for four kinds of output: events, errors, raw data and event data. Each kind has
	/// a Show flag for the display and a Log flag for the daily disk file. The checkboxes and the
	/// upper-case properties keep these flags in step.
	/// </summary>
	public class LogMasterRichTextBox : UserControl
	{
		/// <summary>
		/// Signature of SaveLogSettings, which receives the comma-separated string built by
		/// serializeTool.
		/// </summary>
		public delegate void StringDelegate(string SettingsString);

		/// <summary>
		/// Signature of the two RichTextBox hooks ParseHighlightedText and ColorizeHighlightedText.
		/// </summary>
		public delegate void rtbDelegate(RichTextBox WorkBox);

		/// <summary>
		/// Source for the Ascii, telnet, binary and VT100 views, filled from the display by
		/// MoveTextToBuffer. When null, those views leave the box empty.
		/// </summary>
		public string TextBuffer = "";

		/// <summary>
		/// DeSerialize calls its Load method to apply one string field to a checkbox or to the
		/// line-limit control.
		/// </summary>
		public SafeLoader SafeLoader = new SafeLoader();

		/// <summary>
		/// The Log flags start false, and the designer leaves the four Log checkboxes unchecked to
		/// match, so nothing reaches disk until a checkbox, a property or a caller turns one on.
		/// </summary>
		public bool LogEvents;

		public bool LogError;

		public bool LogData1;

		public bool LogEventData;

		/// <summary>
		/// The Show flags start true, matching the designer's checked Show boxes, so a new control
		/// displays every category.
		/// </summary>
		public bool ShowEvents = true;

		public bool ShowError = true;

		public bool ShowData1 = true;

		public bool ShowEventData = true;

		/// <summary>
		/// Backing field for SHOW_ToolStrip. checkBoxShowToolStrip_CheckedChanged sets tb1.Visible
		/// without writing back here.
		/// </summary>
		public bool ShowTb1 = true;

		/// <summary>
		/// Written by WORD_WRAP and by checkBoxWordWrap_CheckedChanged, each of which also sets
		/// Rtb.WordWrap.
		/// </summary>
		public bool WordWrap;

		/// <summary>
		/// Character offset in Rtb where the VT100 view writes next. It is reset to 0 after each
		/// emulate call.
		/// </summary>
		private int insertIndex;

		public string LogString = "";

		/// <summary>
		/// Each pair is a display name and its patterns, separated by '|', which is the form
		/// FileDialog.Filter takes.
		/// </summary>
		public string FileFilterstring = "Html Files|*.htm;*.html|Rich Text Files|*.rtf|Plain Text File|*.txt|All Files|*.*";

		public StringDelegate SaveLogSettings;

		public rtbDelegate ParseHighlightedText;

		public rtbDelegate ColorizeHighlightedText;

		/// <summary>
		/// Date parts shared by getDateTime, CreateLogFileDirectory and AppendToLogFile to build
		/// the year and month folders and the day file name.
		/// </summary>
		private int YEAR = 2010;

		private int MONTH = 1;

		private int DAY = 1;

		/// <summary>
		/// displayInTelnetEscapeStrings splits the buffer on this character. processInputString
		/// splits on the same character written as a literal.
		/// </summary>
		public char Escape = '\u001b';

		public string PackerVersion = "selvidor LogMasterRichTextBox version 1.00";

		/// <summary>
		/// Set to Bold or Underline by SGR codes 1 and 4, and back to Regular by
		/// resetDisplayDefaults.
		/// </summary>
		private FontStyle CurrentFontStyle;

		/// <summary>
		/// Foreground of each VT100 run. pasteText swaps it with CurrentBackColor under reverse
		/// video, and Cyan is also the value resetDisplayDefaults restores.
		/// </summary>
		public Color CurrentForeColor = Color.Cyan;

		public Color CurrentBackColor = Color.Black;

		private Font CurrentFont;

		/// <summary>
		/// Set from SGR codes 50 to 56.
		/// </summary>
		private float CurrentFontSize;

		/// <summary>
		/// SGR 7 toggles it instead of setting it, so two 7s in a row cancel out.
		/// resetDisplayDefaults clears it.
		/// </summary>
		private bool ReverseVideo;

		/// <summary>
		/// Row text from the last two-value cursor move, stored as received and not clamped.
		/// </summary>
		public string cursorLinePosition = "";

		/// <summary>
		/// Holds the column text from the last two-value cursor move, stored as received and not
		/// clamped.
		/// </summary>
		public string cursorRowPosition = "";

		/// <summary>
		/// 80 columns plus the newline at the end of each row. Used to turn a row and column into a
		/// text offset.
		/// </summary>
		private int NumberOfCharactersPerLine = 81;

		/// <summary>
		/// pasteText applies this font to every run in richTextBoxDummy before copying the run into
		/// Rtb. VT100_Font and SetVt100Font replace it.
		/// </summary>
		public Font Vt100Font = new Font("Courier New", 14f, FontStyle.Bold);

		/// <summary>
		/// Only refers to an open writer during a call to AppendToLogFile.
		/// </summary>
		private StreamWriter LogFile;

		/// <summary>
		/// Root of the year\month\day.txt tree. LOG_Directory, DeSerialize and
		/// buttonApplySettings_Click replace it.
		/// </summary>
		public string DefaultLogDirectory = "C:\\selvidor files\\Log Files";

		public string DefaultFileName = "";

		/// <summary>
		/// Filter for the Open and Save dialogs in tb1_ButtonClick. DEFAULT_FILETYPE sets both this
		/// field and its text box, while DeSerialize fills only the text box.
		/// </summary>
		public string DefaultFileType = "Html Files|*.htm;*.html|Rich Text Files|*.rtf|Plain Text File|*.txt|All Files|*.*";

		/// <summary>
		/// Holds the context menu, the tooltip and the image list, and Dispose releases it.
		/// </summary>
		private IContainer components;

		public CheckBox checkBoxLogErrors;

		public CheckBox checkBoxLogEventData;

		public CheckBox checkBoxLogEvents;

		public CheckBox checkBoxShowEventData;

		public CheckBox checkBoxLogData1;

		public CheckBox checkBoxShowData1;

		public CheckBox checkBoxShowEvents;

		public CheckBox checkBoxShowErrors;

		public Label label8;

		public Label label4;

		public Label label3;

		public Label label2;

		public Label label1;

		public ToolTip toolTip1;

		private FontDialog fontDialog1;

		/// <summary>
		/// Both addColorText overloads compare the box's line count with this value on every
		/// append.
		/// </summary>
		public NumericUpDown NudMaxLinesToDisplay;

		/// <summary>
		/// Starts hidden. The context menu item and a double-click on the panel both toggle it.
		/// </summary>
		public Panel panelSettings;

		private ContextMenuStrip contextMenuStrip1;

		private ToolStripMenuItem showEventLogSettingsBoxToolStripMenuItem;

		private ToolStripMenuItem saveHighLightedTextToFileToolStripMenuItem;

		private ToolStripMenuItem saveEntireLogToFileToolStripMenuItem;

		private ToolStripMenuItem clearAllTextToolStripMenuItem;

		private ToolStripMenuItem startFileStreamToToolStripMenuItem;

		private ToolStripMenuItem stopStartFileStreamTocSelvidorFilesSelvidorLogDateTimeToolStripMenuItem;

		/// <summary>
		/// Scratch box that the save-selection menu item fills through the clipboard before writing
		/// it to disk.
		/// </summary>
		private RichTextBox RTBTemp;

		private ToolStripMenuItem applySettingsAsDefaultToolStripMenuItem;

		public CheckBox checkBoxShowToolStrip;

		private ImageList imgList;

		private SaveFileDialog sfd1;

		private OpenFileDialog ofd1;

		private ColorDialog colorDialog1;

		public ToolBar tb1;

		private ToolBarButton tbbSeparator0;

		private ToolBarButton tbbOpen;

		private ToolBarButton tbbSave;

		private ToolBarButton tbbSeparator1;

		private ToolBarButton tbbLeft;

		private ToolBarButton tbbRight;

		private ToolBarButton tbbCenter;

		private ToolBarButton tbbParse;

		private ToolBarButton tbbSeparator3;

		private ToolBarButton tbbBold;

		private ToolBarButton tbbItalic;

		private ToolBarButton tbbUnderline;

		private ToolBarButton tbbSeparator4;

		private ToolBarButton tbbStrikeout;

		private ToolBarButton tbbSeparator5;

		private ToolBarButton tbbSuperScript;

		private ToolBarButton tbbSubScript;

		private ToolBarButton tbbSeparator6;

		private ToolBarButton tbbFont;

		private ToolBarButton tbbColor;

		/// <summary>
		/// Main display. It is an HtmlRichTextBox, whose AddHTML, GetHTML, superscript, subscript
		/// and InternalUpdating members the toolbar code relies on.
		/// </summary>
		public HtmlRichText.HtmlRichTextBox Rtb;

		private ToolStripMenuItem copyToolStripMenuItem;

		private ToolStripMenuItem pasteToolStripMenuItem;

		private ToolStripMenuItem cutToolStripMenuItem;

		private ToolStripMenuItem showHideToolBarToolStripMenuItem;

		private Button buttonApplySettings;

		public Label label7;

		private TextBox textBoxDefaultFileType;

		private TextBox textBoxDefaultFileName;

		private TextBox textBoxDefaultDirectory;

		/// <summary>
		/// The designer labels this box AutoParse. No handler is attached here, so its state only
		/// travels through serializeTool and DeSerialize.
		/// </summary>
		public CheckBox checkBox2;

		/// <summary>
		/// The designer labels this box AutoLoad. Like checkBox2, its state only travels through
		/// the settings string.
		/// </summary>
		public CheckBox checkBox1;

		public Label label6;

		public Label label5;

		private ToolBarButton TbDisplayInAscii;

		private ToolBarButton TsbDisplayTelnetcmds;

		private ToolBarButton TbDisplayBinarydata;

		private ToolBarButton TbDisplaySexify;

		private ToolBarButton TbDisplayInVT100Format;

		/// <summary>
		/// Scratch box on the settings panel where pasteText formats each VT100 run.
		/// Double-clicking it opens the VT100 font dialog.
		/// </summary>
		private RichTextBox richTextBoxDummy;

		private ToolStripMenuItem moveTextToBufferToolStripMenuItem;

		public CheckBox checkBoxWordWrap;

		/// <summary>
		/// Builds the controls, applies the English tooltips and makes the toolbar's visibility
		/// match its checkbox.
		/// </summary>
		public LogMasterRichTextBox()
		{
			InitializeComponent();
			// Must follow InitializeComponent, which creates toolTip1 and the controls it targets.
			initializeEnglishToolTips();
			// The designer leaves this box checked, so the toolbar starts visible.
			tb1.Visible = checkBoxShowToolStrip.Checked;
		}

		/// <summary>
		/// Pushes the public flags into the checkboxes. Call it after setting the flags directly,
		/// because the CheckedChanged handlers copy checkbox values back into the flags.
		/// </summary>
		public void setupLoggingCheckBoxes()
		{
			// Each assignment raises CheckedChanged only when the value differs, and the handler
			// then copies the same value back into its flag, so the flags end as they were.
			checkBoxLogData1.Checked = LogData1;
			checkBoxLogEventData.Checked = LogEventData;
			checkBoxLogErrors.Checked = LogError;
			checkBoxLogEvents.Checked = LogEvents;
			checkBoxShowData1.Checked = ShowData1;
			checkBoxShowEventData.Checked = ShowEventData;
			checkBoxShowErrors.Checked = ShowError;
			checkBoxShowEvents.Checked = ShowEvents;
		}

		public void addColorText(string textToAdd, Color TextColor)
		{
			// The colour range starts at the caret, while AppendText always adds at the end. The
			// caret must therefore be at the end for the colour to land on the new text.
			int selectionStart = Rtb.SelectionStart;
			// Example: with 10 characters in the box and the caret at the end, adding "abc"
			// appends at 10, selects 10 to 13, colours those three and leaves the caret at 13.
			int length = textToAdd.Length;
			Rtb.AppendText(textToAdd);
			Rtb.SelectionStart = selectionStart;
			Rtb.SelectionLength = length;
			Rtb.SelectionColor = TextColor;
			Rtb.SelectionStart = selectionStart + length;
			// Trimming starts once the last character's zero-based line index exceeds
			// NudMaxLinesToDisplay (203 by default, range 20 to 10000). It removes the first half
			// of the characters, not lines. Cut puts the removed text on the clipboard, replacing
			// what was there.
			if (Rtb.GetLineFromCharIndex(Rtb.Text.Length - 1) > NudMaxLinesToDisplay.Value)
			{
				Rtb.SelectionStart = 0;
				// Example: a 12000-character box loses its first 6000 characters in one step. The
				// line count left over depends on line lengths, so a later append may trim again.
				Rtb.SelectionLength = Rtb.Text.Length / 2;
				Rtb.Cut();
				// Moves the caret to the last character and scrolls the view there, so the newest
				// text stays in sight.
				Rtb.SelectionStart = Rtb.Text.Length - 1;
				Rtb.ScrollToCaret();
			}
		}

		public void Clear()
		{
			Rtb.Clear();
		}

		/// <summary>
		/// Appends with no colour, no line-limit trim and no Show or Log check, so this text never
		/// reaches the log file.
		/// </summary>
		public void AppendText(string TextToAppend)
		{
			Rtb.AppendText(TextToAppend);
		}

		public void SelectAll()
		{
			Rtb.SelectAll();
		}

		/// <summary>
		/// Colours whatever range is currently selected in Rtb.
		/// </summary>
		public void SelectionColor(Color DesiredSelectionColor)
		{
			Rtb.SelectionColor = DesiredSelectionColor;
		}

		/// <summary>
		/// Follows the same steps as the two-argument overload and also sets the font of the new
		/// text. The trim rule and the caret rule are therefore the same.
		/// </summary>
		public void addColorText(string textToAdd, Color TextColor, Font DesiredFont)
		{
			int selectionStart = Rtb.SelectionStart;
			int length = textToAdd.Length;
			Rtb.AppendText(textToAdd);
			Rtb.SelectionStart = selectionStart;
			Rtb.SelectionLength = length;
			Rtb.SelectionColor = TextColor;
			Rtb.SelectionFont = DesiredFont;
			Rtb.SelectionStart = selectionStart + length;
			if (Rtb.GetLineFromCharIndex(Rtb.Text.Length - 1) > NudMaxLinesToDisplay.Value)
			{
				Rtb.SelectionStart = 0;
				Rtb.SelectionLength = Rtb.Text.Length / 2;
				Rtb.Cut();
				Rtb.SelectionStart = Rtb.Text.Length - 1;
				Rtb.ScrollToCaret();
			}
		}

		public void addErrorLog(string ErrorMessage)
		{
			// The timestamp comes before the ShowError check, so it still appears when errors are
			// hidden but another category is shown.
			addTime();
			if (ShowError)
			{
				// Error text is framed by newlines and is always drawn in Fuchsia.
				addColorText("\n" + ErrorMessage + "\n", Color.Fuchsia);
			}
			if (LogError)
			{
				// Only the bare message goes to the file. The surrounding newlines are added for
				// the display only.
				Log(ErrorMessage);
			}
		}

		/// <summary>
		/// Example: 9 h 5 min 3 s 7 ms gives "9;5;3;7 - " followed by day, month and year, with no
		/// part zero-padded. DateTime.Now is read once per part, so the parts can come from
		/// slightly different instants.
		/// </summary>
		public string timeStamp()
		{
			// Uses ';' and ',' instead of ':' and '/' because the result goes into file names,
			// where ':' and '/' are not allowed on Windows.
			return "" + DateTime.Now.Hour + ";" + DateTime.Now.Minute + ";" + DateTime.Now.Second + ";" + DateTime.Now.Millisecond + " - " + DateTime.Now.Day + "," + DateTime.Now.Month + "," + DateTime.Now.Year;
		}

		public string short_TimeStamp()
		{
			// "T" is the current culture's long time pattern, so the separators and the 12- or
			// 24-hour form follow that culture.
			return $"{DateTime.Now:T}" + " ";
		}

		/// <summary>
		/// Month and day come first, separated by ',', then hour, minute and second, each followed
		/// by ';'. No part is padded.
		/// </summary>
		public string hms_TimeStamp()
		{
			return "" + DateTime.Now.Month + "," + DateTime.Now.Day + "," + DateTime.Now.Hour + ";" + DateTime.Now.Minute + ";" + DateTime.Now.Second + ";";
		}

		/// <summary>
		/// The same layout as timeStamp without the millisecond part. The seconds are still
		/// followed by ';', giving for example "9;5;3; - " before the date.
		/// </summary>
		public string timeStampWithoutMilliseconds()
		{
			return "" + DateTime.Now.Hour + ";" + DateTime.Now.Minute + ";" + DateTime.Now.Second + ";" + " - " + DateTime.Now.Day + "," + DateTime.Now.Month + "," + DateTime.Now.Year;
		}

		public void scrollToBottom()
		{
			// Math.Max keeps the caret at 0 in an empty box, where TextLength - 1 would be -1.
			Rtb.SelectionStart = Math.Max(0, Rtb.TextLength - 1);
			Rtb.ScrollToCaret();
		}

		/// <summary>
		/// The Send variants colour event data White and the Rcv variants colour it Red. All of
		/// them still pass the ShowEventData and LogEventData checks.
		/// </summary>
		public void SendEventData(string EventData)
		{
			addEventData(EventData, Color.White);
		}

		public void SendEventDataTD(string EventData)
		{
			addEventDataTD(EventData, Color.White);
		}

		public void RcvEventData(string EventData)
		{
			addEventData(EventData, Color.Red);
		}

		public void RcvEventDataTD(string EventData)
		{
			addEventDataTD(EventData, Color.Red);
		}

		/// <summary>
		/// The raw variants draw the string as a hex dump, gated by ShowData1 and LogData1.
		/// </summary>
		public void SendRawData(string EventData)
		{
			addDataToListBox(EventData, Color.White);
		}

		public void RcvRawData(string EventData)
		{
			addDataToListBox(EventData, Color.Red);
		}

		/// <summary>
		/// Shows and logs the message exactly as given. No timestamp or newline is added.
		/// </summary>
		public void addEventLog(string EventMessage, Color MessageColor)
		{
			if (ShowEvents)
			{
				addColorText(EventMessage, MessageColor);
			}
			if (LogEvents)
			{
				Log(EventMessage);
			}
		}

		public void addEventLogTD(string EventMessage)
		{
			if (ShowEvents)
			{
				// The TD variants put a timestamp on a new line before the message, both on screen
				// and in the file.
				addColorText("\n" + short_TimeStamp() + " " + EventMessage, Color.Cyan);
			}
			if (LogEvents)
			{
				Log("\n" + short_TimeStamp() + " " + EventMessage);
			}
		}

		/// <summary>
		/// The font applies only to the on-screen text. The file gets the same timestamped line as
		/// the other TD overloads.
		/// </summary>
		public void addEventLogTD(string EventMessage, Color MsgColor, Font MsgFont)
		{
			if (ShowEvents)
			{
				addColorText("\n" + short_TimeStamp() + " " + EventMessage, MsgColor, MsgFont);
			}
			if (LogEvents)
			{
				Log("\n" + short_TimeStamp() + " " + EventMessage);
			}
		}

		public void addEventLogTD(string EventMessage, Color MsgColor)
		{
			if (ShowEvents)
			{
				addColorText("\n" + short_TimeStamp() + " " + EventMessage, MsgColor);
			}
			if (LogEvents)
			{
				Log("\n" + short_TimeStamp() + " " + EventMessage);
			}
		}

		/// <summary>
		/// Cyan is also the box's designer ForeColor, so without another colour the text matches
		/// the box's normal text.
		/// </summary>
		public void addEventLog(string EventMessage)
		{
			if (ShowEvents)
			{
				addColorText(EventMessage, Color.Cyan);
			}
			if (LogEvents)
			{
				Log(EventMessage);
			}
		}

		/// <summary>
		/// Shared by addWhiteData, addBlueData and addRedData. It adds no timestamp or newline.
		/// </summary>
		public void addDataLog(string DataToAdd, Color DataColor)
		{
			if (ShowData1)
			{
				addColorText(DataToAdd, DataColor);
			}
			if (LogData1)
			{
				Log(DataToAdd);
			}
		}

		public void addDataLogTD(string DataToAdd, Color DataColor)
		{
			if (ShowData1)
			{
				addColorText("\n" + short_TimeStamp() + " " + DataToAdd, DataColor);
			}
			if (LogData1)
			{
				Log("\n" + short_TimeStamp() + " " + DataToAdd);
			}
		}

		public void addEventData(string DataToAdd)
		{
			addEventData(DataToAdd, Color.Cyan);
		}

		/// <summary>
		/// Writes in the event-data category, so its checks use ShowEventData and LogEventData, not
		/// ShowEvents and LogEvents.
		/// </summary>
		public void addEventData(string DataToAdd, Color DataColor)
		{
			if (ShowEventData)
			{
				addColorText(DataToAdd, DataColor);
			}
			if (LogEventData)
			{
				Log(DataToAdd);
			}
		}

		public void addEventDataTD(string DataToAdd)
		{
			addEventDataTD(DataToAdd, Color.Cyan);
		}

		public void addEventDataTD(string DataToAdd, Color DataColor)
		{
			if (ShowEventData)
			{
				addColorText("\n" + short_TimeStamp() + " " + DataToAdd, DataColor);
			}
			if (LogEventData)
			{
				Log("\n" + short_TimeStamp() + " " + DataToAdd);
			}
		}

		public void addEventDataTD(string DataToAdd, Color DataColor, Font DesiredFont)
		{
			if (ShowEventData)
			{
				addColorText("\n" + short_TimeStamp() + " " + DataToAdd, DataColor, DesiredFont);
			}
			if (LogEventData)
			{
				Log("\n" + short_TimeStamp() + " " + DataToAdd);
			}
		}

		private void checkBoxLogData2_CheckedChanged(object sender, EventArgs e)
		{
			// Wired to checkBoxLogEventData.
			LogEventData = checkBoxLogEventData.Checked;
		}

		private void checkBoxShowData2_CheckedChanged(object sender, EventArgs e)
		{
			// Wired to checkBoxShowEventData.
			ShowEventData = checkBoxShowEventData.Checked;
		}

		/// <summary>
		/// Each of these handlers copies one checkbox into its flag, so a user's click takes effect
		/// from the next message on.
		/// </summary>
		private void checkBoxLogData1_CheckedChanged(object sender, EventArgs e)
		{
			LogData1 = checkBoxLogData1.Checked;
		}

		private void checkBoxLogEvents_CheckedChanged(object sender, EventArgs e)
		{
			LogEvents = checkBoxLogEvents.Checked;
		}

		private void checkBoxLogErrors_CheckedChanged(object sender, EventArgs e)
		{
			LogError = checkBoxLogErrors.Checked;
		}

		private void checkBoxShowData1_CheckedChanged(object sender, EventArgs e)
		{
			ShowData1 = checkBoxShowData1.Checked;
		}

		private void checkBoxShowEvents_CheckedChanged(object sender, EventArgs e)
		{
			ShowEvents = checkBoxShowEvents.Checked;
		}

		private void checkBoxShowErrors_CheckedChanged(object sender, EventArgs e)
		{
			ShowError = checkBoxShowErrors.Checked;
		}

		public void addTime()
		{
			// One timestamp serves all categories. It is shown if any category is displayed and
			// logged if any is logged, whatever kind of message follows.
			string text = "\n" + short_TimeStamp() + " ";
			if (ShowEvents || ShowError || ShowData1 || ShowEventData)
			{
				addColorText(text, Color.Lime);
			}
			if (LogEvents || LogError || LogData1 || LogEventData)
			{
				Log(text);
			}
		}

		/// <summary>
		/// Every string written to disk passes through here, so all four categories share one daily
		/// file.
		/// </summary>
		public void Log(string textToLog)
		{
			AppendToLogFile(textToLog);
		}

		public void Log(byte[] textToLog)
		{
		}

		public void addWhiteData(string DataToAdd)
		{
			addDataLog(DataToAdd, Color.White);
		}

		/// <summary>
		/// "Blue" here means Cyan, the same colour as the default event text.
		/// </summary>
		public void addBlueData(string DataToAdd)
		{
			addDataLog(DataToAdd, Color.Cyan);
		}

		public void addRedData(string DataToAdd)
		{
			addDataLog(DataToAdd, Color.Red);
		}

		/// <summary>
		/// Dumps the whole array.
		/// </summary>
		public void addDataToListBox(byte[] dataToAdd, Color TextColor)
		{
			addDataToListBox(dataToAdd, dataToAdd.Length, TextColor);
		}

		/// <summary>
		/// Always draws into Rtb.
		/// </summary>
		public void addDataToListBox(byte[] dataToAdd, int numberofcharcterstoadd, Color TextColor)
		{
			addDataToListBox(dataToAdd, numberofcharcterstoadd, TextColor, Rtb);
		}

		public void addDataToListBox(byte[] dataToAdd, int numberofcharcterstoadd, Color TextColor, RichTextBox printBox)
		{
			if (LogData1)
			{
				Log(dataToAdd);
			}
			if (!ShowData1)
			{
				return;
			}
			// The count is clamped to the array length.
			if (numberofcharcterstoadd > dataToAdd.Length)
			{
				numberofcharcterstoadd = dataToAdd.Length;
			}
			int num = 0;
			string hexRow = "";
			string charRow = "";
			// Example: with 10 bytes, one full row is flushed after the eighth byte. The loop then
			// ends with 2 bytes still held in hexRow and charRow for the padding step.
			while (num < numberofcharcterstoadd)
			{
				// Each byte becomes two lower-case hex digits and a space. The side column shows
				// bytes 32 to 127 as characters and everything else as '.'.
				hexRow = hexRow + $"{(int)dataToAdd[num]:x2} ";
				charRow = ((dataToAdd[num] < 32 || dataToAdd[num] > 127) ? (charRow + ".") : (charRow + (char)dataToAdd[num]));
				num++;
				// Every 8 bytes a row is flushed: 24 hex characters, one extra space, then the
				// character column in Cyan.
				if ((num & 7) == 0)
				{
					hexRow += " ";
					addColorText(hexRow, TextColor);
					if (charRow.Length > 8)
					{
						charRow += charRow.Length;
					}
					addColorText(charRow + "\n", Color.Cyan);
					hexRow = "";
					charRow = "";
				}
			}
			// Pads the last partial row with dashes so the character column lines up. Example: 5
			// bytes left gives 3*(8-5) = 9, so 8 dashes plus two spaces. When the count is a
			// multiple of 8, including zero, a full row of 23 dashes is written.
			int padWidth = 3 * (8 - (num & 7));
			num = 0;
			while (num < padWidth - 1)
			{
				hexRow += "-";
				num++;
			}
			// Full rows and padded rows are the same width before the character column. A full row
			// is 24 + 1 = 25 characters, and a 5-byte row is 15 + 8 + 2 = 25.
			hexRow += "  ";
			addColorText(hexRow, TextColor);
			addColorText(charRow + "\n", Color.Cyan);
		}

		public void addDataToListBox(string dataString, Color TextColor)
		{
			addDataToListBox(dataString, TextColor, Rtb);
		}

		public void addDataToListBox(string dataString, Color TextColor, RichTextBox printBox)
		{
			// The whole string goes to the log file before, and independent of, the display check.
			if (LogData1)
			{
				Log(dataString);
			}
			if (!ShowData1)
			{
				return;
			}
			int num = 0;
			string hexRow = "";
			string charRow = "";
			// Works on UTF-16 characters, not bytes, so each char takes one cell.
			while (num < dataString.Length)
			{
				// Characters above 255 print as more than two hex digits, which widens that row.
				hexRow = hexRow + $"{(int)dataString[num]:x2} ";
				// The same 32-to-127 test as the byte version, applied to chars.
				charRow = ((dataString[num] < ' ' || dataString[num] > '\u007f') ? (charRow + ".") : (charRow + dataString[num]));
				num++;
				if ((num & 7) == 0)
				{
					hexRow += " ";
					addColorText(hexRow, TextColor);
					addColorText(charRow + "\n", Color.Cyan);
					hexRow = "";
					charRow = "";
				}
			}
			// Padding is worked out as in the byte overload, so a string whose length is a
			// multiple of 8, including an empty string, ends with a full dash row.
			int padWidth = 3 * (8 - (num & 7));
			num = 0;
			while (num < padWidth - 1)
			{
				hexRow += "-";
				num++;
			}
			hexRow += "  ";
			addColorText(hexRow, TextColor);
			addColorText(charRow + "\n", Color.Cyan);
		}

		/// <summary>
		/// Unlike the other upper-case properties, this one leaves checkBoxWordWrap as it is.
		/// </summary>
		public bool WORD_WRAP
		{
			get
			{
				return WordWrap;
			}
			set
			{
				WordWrap = value;
				Rtb.WordWrap = WordWrap;
			}
		}

		/// <summary>
		/// Setting Checked also raises checkBoxShowToolStrip_CheckedChanged on a change, and that
		/// handler sets tb1.Visible to the same value.
		/// </summary>
		public bool SHOW_ToolStrip
		{
			get
			{
				return ShowTb1;
			}
			set
			{
				ShowTb1 = value;
				checkBoxShowToolStrip.Checked = ShowTb1;
				tb1.Visible = ShowTb1;
			}
		}

		public bool SHOW_RAW_DATA
		{
			get
			{
				return ShowData1;
			}
			set
			{
				ShowData1 = value;
				// Setting Checked raises the checkbox's CheckedChanged handler, which writes the
				// same value back to the field.
				checkBoxShowData1.Checked = ShowData1;
			}
		}

		/// <summary>
		/// Follows the same pattern as SHOW_RAW_DATA: the field first, then the checkbox, whose
		/// handler writes the same value back.
		/// </summary>
		public bool SHOW_EVENT_DATA
		{
			get
			{
				return ShowEventData;
			}
			set
			{
				ShowEventData = value;
				checkBoxShowEventData.Checked = ShowEventData;
			}
		}

		public bool SHOW_EVENTS
		{
			get
			{
				return ShowEvents;
			}
			set
			{
				ShowEvents = value;
				checkBoxShowEvents.Checked = ShowEvents;
			}
		}

		public bool SHOW_ERRORS
		{
			get
			{
				return ShowError;
			}
			set
			{
				ShowError = value;
				checkBoxShowErrors.Checked = ShowError;
			}
		}

		/// <summary>
		/// The Log properties follow the same field-then-checkbox pattern, so the disk flags and
		/// the panel never disagree after a set.
		/// </summary>
		public bool LOG_RAW_DATA
		{
			get
			{
				return LogData1;
			}
			set
			{
				LogData1 = value;
				checkBoxLogData1.Checked = LogData1;
			}
		}

		public bool LOG_EVENT_DATA
		{
			get
			{
				return LogEventData;
			}
			set
			{
				LogEventData = value;
				checkBoxLogEventData.Checked = LogEventData;
			}
		}

		public bool LOG_EVENTS
		{
			get
			{
				return LogEvents;
			}
			set
			{
				LogEvents = value;
				checkBoxLogEvents.Checked = LogEvents;
			}
		}

		public bool LOG_ERRORS
		{
			get
			{
				return LogError;
			}
			set
			{
				LogError = value;
				checkBoxLogErrors.Checked = LogError;
			}
		}

		/// <summary>
		/// Keeps the field and the settings text box equal, so the next serializeTool call saves
		/// this directory.
		/// </summary>
		public string LOG_Directory
		{
			get
			{
				return DefaultLogDirectory;
			}
			set
			{
				DefaultLogDirectory = value;
				textBoxDefaultDirectory.Text = DefaultLogDirectory;
			}
		}

		/// <summary>
		/// Sets both the field and the text box. The Open and Save dialogs read the text box, not
		/// this field.
		/// </summary>
		public string DEFAULT_FILENAME
		{
			get
			{
				return DefaultFileName;
			}
			set
			{
				DefaultFileName = value;
				textBoxDefaultFileName.Text = value;
			}
		}

		public string DEFAULT_FILETYPE
		{
			get
			{
				return DefaultFileType;
			}
			set
			{
				DefaultFileType = value;
				textBoxDefaultFileType.Text = value;
			}
		}

		/// <summary>
		/// Unlike SetVt100Font, this does not change richTextBoxDummy's font. pasteText applies
		/// Vt100Font to each run anyway.
		/// </summary>
		public Font VT100_Font
		{
			get
			{
				return Vt100Font;
			}
			set
			{
				Vt100Font = value;
			}
		}

		private void richTextBox1_MouseDown(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// SetToolTip replaces any earlier text for the same control, so calling this after
		/// initializeGermanToolTips switches back to English.
		/// </summary>
		public void initializeEnglishToolTips()
		{
			toolTip1.SetToolTip(Rtb, "This is the main display, Right click here to enable Settings window for different levels of display and Logging");
			toolTip1.SetToolTip(checkBoxLogErrors, "Enables Error Logging To Disk");
			toolTip1.SetToolTip(checkBoxLogEvents, "Enables Event Logging To Disk");
			toolTip1.SetToolTip(checkBoxLogData1, "Enables Logging To Disk of Data level 1");
			toolTip1.SetToolTip(checkBoxLogEventData, "Enables Logging To Disk of Data level 2");
			toolTip1.SetToolTip(checkBoxShowEvents, "Enables Display of Events");
			toolTip1.SetToolTip(checkBoxShowErrors, "Enables Display of Errors");
			toolTip1.SetToolTip(checkBoxShowData1, "Enables Display of Data Level1");
			toolTip1.SetToolTip(checkBoxShowEventData, "Enables Display of Data Level2");
		}

		/// <summary>
		/// Covers the same nine controls as the English set.
		/// </summary>
		public void initializeGermanToolTips()
		{
			toolTip1.SetToolTip(Rtb, "Dies ist die Haupt-Display, rechts klicken Sie hier, um die Fenster Einstellungen für verschiedene Ebenen der Anzeige und Protokollierung");
			toolTip1.SetToolTip(checkBoxLogErrors, "Aktiviert die Protokollierung Fehler auf der Festplatte");
			toolTip1.SetToolTip(checkBoxLogEvents, "Aktiviert Ereignisprotokollierung auf die Festplatte");
			toolTip1.SetToolTip(checkBoxLogData1, "Aktiviert die Protokollierung zur Festplatte von Daten Ebene 1");
			toolTip1.SetToolTip(checkBoxLogEventData, "Aktiviert die Protokollierung zur Festplatte von Data-Ebene 2");
			toolTip1.SetToolTip(checkBoxShowEvents, "Ermöglicht die Anzeige von Events");
			toolTip1.SetToolTip(checkBoxShowErrors, "Ermöglicht die Anzeige von Fehlern");
			toolTip1.SetToolTip(checkBoxShowData1, "Ermöglicht die Anzeige von Daten Level1");
			toolTip1.SetToolTip(checkBoxShowEventData, "Ermöglicht die Anzeige von Daten level2");
		}

		private void label8_MouseDown(object sender, MouseEventArgs e)
		{
			// A right-click on this label changes the font of the whole display. Cancel keeps the
			// current font.
			if (e.Button == MouseButtons.Right)
			{
				FontDialog fontDialog = new FontDialog();
				fontDialog.Font = Rtb.Font;
				if (fontDialog.ShowDialog() != DialogResult.Cancel)
				{
					Rtb.Font = fontDialog.Font;
				}
			}
		}

		private void richTextBox1_DoubleClick(object sender, EventArgs e)
		{
			// A double-click clears the display without asking. The log file is not affected.
			Rtb.Clear();
		}

		private void showEventLogSettingsBoxToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Same toggle as panelSettings_DoubleClick.
			panelSettings.Visible = !panelSettings.Visible;
		}

		private void saveHighLightedTextToFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// PrepDirectory creates the folder if it is missing. It returns false after reporting
			// any failure, and the save is then skipped.
			if (PrepDirectory("C:\\selvidor files\\Log Files\\"))
			{
				RTBTemp.Clear();
				// Copies the selection into RTBTemp through the clipboard. Fewer than two
				// characters saves nothing.
				Rtb.Copy();
				RTBTemp.Paste();
				if (!(RTBTemp.Text.Length < 2))
				{
					// The file name has no extension, and the content is written as plain text.
					RTBTemp.SaveFile("C:\\selvidor files\\Log Files\\User Log " + timeStamp(), RichTextBoxStreamType.PlainText);
				}
			}
		}

		private void saveEntireLogToFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (PrepDirectory("C:\\selvidor files\\Log Files\\"))
			{
				// Saves the whole display as plain text, so colours and fonts are lost.
				Rtb.SaveFile("C:\\selvidor files\\Log Files\\User Log " + timeStamp(), RichTextBoxStreamType.PlainText);
			}
		}

		private void clearAllTextToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Rtb.Clear();
		}

		private void copyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Copy, paste and cut all go through the system clipboard, replacing or reading
			// whatever it holds.
			Rtb.Copy();
		}

		private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Rtb.Paste();
		}

		private void cutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Rtb.Cut();
		}

		private void showHideToolBarToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Flips the checkbox and sets visibility directly. The checkbox's own handler then
			// sets the same value again.
			checkBoxShowToolStrip.Checked = !checkBoxShowToolStrip.Checked;
			tb1.Visible = checkBoxShowToolStrip.Checked;
		}

		public bool PrepDirectory(string DirectoryName)
		{
			try
			{
				// Returns true when the directory already exists or was just created.
				if (!Directory.Exists(DirectoryName))
				{
					Directory.CreateDirectory(DirectoryName);
				}
				return true;
			}
			catch (Exception ex)
			{
				// The error goes to the display and, when error logging is on, to the daily log
				// file.
				addErrorLog("cannot find valid directory " + DirectoryName + " " + ex.ToString());
				return false;
			}
		}

		public void getDateTime()
		{
			// Reads DateTime.Now once, so the year, month and day all come from the same instant.
			DateTime now = DateTime.Now;
			YEAR = now.Year;
			MONTH = now.Month;
			DAY = now.Day;
		}

		public void CreateLogFileDirectory()
		{
			getDateTime();
			if (!Directory.Exists(DefaultLogDirectory))
			{
				Directory.CreateDirectory(DefaultLogDirectory);
			}
			// Creates each missing level in turn. The file itself is created by AppendToLogFile.
			string year = YEAR.ToString();
			string month = MONTH.ToString();
			string day = DAY.ToString();
			string path = DefaultLogDirectory;
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			path = path + "\\" + year;
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			path = path + "\\" + month;
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			_ = path + "\\" + day + ".txt";
		}

		public void AppendToLogFile(string MessageToLog)
		{
			// Must run before the path is built. Both callers call it first, so the field
			// initialisers never reach a path.
			getDateTime();
			string year = YEAR.ToString();
			string month = MONTH.ToString();
			string day = DAY.ToString();
			// The path is DefaultLogDirectory\year\month\day.txt without zero padding, so month 3
			// is folder "3". A new file starts each day.
			string monthDirectory = DefaultLogDirectory + "\\" + year + "\\" + month;
			string path = monthDirectory + "\\" + day + ".txt";
			if (!Directory.Exists(monthDirectory))
			{
				CreateLogFileDirectory();
			}
			// Both branches end with a writer at the end of the file. The first creates the file,
			// and the second appends to the existing one.
			if (!File.Exists(path))
			{
				LogFile = new StreamWriter(path);
			}
			else
			{
				LogFile = File.AppendText(path);
			}
			// Messages are separated by the leading newline plus the one WriteLine adds. The
			// writer is opened and closed on every call, so the file is not held open between
			// messages.
			LogFile.WriteLine("\n" + MessageToLog);
			// Closing flushes the buffered line to disk before the method returns.
			LogFile.Close();
		}

		private void applySettingsAsDefaultToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Nothing is saved when no handler is attached.
			if (SaveLogSettings != null)
			{
				SaveLogSettings(serializeTool());
			}
		}

		private void tb1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			// Buttons are told apart by ToolTipText. Each case label must match the designer's
			// ToolTipText exactly, or that button does nothing.
			string toolTipText = e.Button.ToolTipText;
			// Separators have no ToolTipText set, so they match no case, and only UpdateToolbar
			// runs for them.
			switch (toolTipText)
			{
				case "Bold":
					// SelectionFont is null when the selection spans several fonts, and the style
					// toggle is then skipped.
					if (Rtb.SelectionFont != null)
					{
						// XOR flips only this style bit and keeps the others.
						Rtb.SelectionFont = new Font(Rtb.SelectionFont, Rtb.SelectionFont.Style ^ FontStyle.Bold);
					}
					break;
				case "Italic":
					if (Rtb.SelectionFont != null)
					{
						Rtb.SelectionFont = new Font(Rtb.SelectionFont, Rtb.SelectionFont.Style ^ FontStyle.Italic);
					}
					break;
				case "Underline":
					if (Rtb.SelectionFont != null)
					{
						Rtb.SelectionFont = new Font(Rtb.SelectionFont, Rtb.SelectionFont.Style ^ FontStyle.Underline);
					}
					break;
				case "Strikeout":
					if (Rtb.SelectionFont != null)
					{
						Rtb.SelectionFont = new Font(Rtb.SelectionFont, Rtb.SelectionFont.Style ^ FontStyle.Strikeout);
					}
					break;
				case "Super":
					// Pushed is read as the state the user just chose. Setting superscript clears
					// subscript, so only one is active.
					if (tbbSuperScript.Pushed)
					{
						Rtb.SetSuperScript(true);
						Rtb.SetSubScript(false);
					}
					else
					{
						Rtb.SetSuperScript(false);
					}
					break;
				case "Sub":
					if (tbbSubScript.Pushed)
					{
						Rtb.SetSubScript(true);
						Rtb.SetSuperScript(false);
					}
					else
					{
						Rtb.SetSubScript(false);
					}
					break;
				case "Left":
					// Left is a plain button in the designer, while Right and Center are toggles.
					// UpdateToolbar sets Pushed on all three from the current alignment.
					Rtb.SelectionAlignment = HorizontalAlignment.Left;
					break;
				case "Right":
					Rtb.SelectionAlignment = HorizontalAlignment.Right;
					break;
				case "Center":
					Rtb.SelectionAlignment = HorizontalAlignment.Center;
					break;
				case "Open":
					try
					{
						// The dialog starts from the panel's directory and file-name text boxes,
						// with DefaultFileType as its filter.
						ofd1.Filter = DefaultFileType;
						ofd1.InitialDirectory = textBoxDefaultDirectory.Text;
						ofd1.FileName = textBoxDefaultFileName.Text;
						if (ofd1.ShowDialog() == DialogResult.OK && ofd1.FileName.Length > 0)
						{
							// Only .rtf, .txt, .htm and .html are loaded, with case ignored. Any
							// other extension loads nothing.
							string extension = Path.GetExtension(ofd1.FileName).ToLower();
							if (extension == ".rtf")
							{
								Rtb.LoadFile(ofd1.FileName, RichTextBoxStreamType.RichText);
							}
							else if (extension == ".txt")
							{
								Rtb.LoadFile(ofd1.FileName, RichTextBoxStreamType.PlainText);
							}
							else if (extension == ".htm" || extension == ".html")
							{
								// The whole HTML file is read as one string and handed to AddHTML,
								// which adds to the box instead of clearing it first.
								StreamReader streamReader = File.OpenText(ofd1.FileName);
								string htmlString = streamReader.ReadToEnd();
								streamReader.Close();
								Rtb.AddHTML(htmlString);
							}
						}
					}
					catch
					{
						// Any failure in the open path, including one inside AddHTML, ends here
						// with a message that names the file.
						MessageBox.Show("There was an error loading the file: " + ofd1.FileName);
					}
					break;
				case "Save":
					{
						sfd1.Filter = DefaultFileType;
						sfd1.InitialDirectory = textBoxDefaultDirectory.Text;
						sfd1.FileName = textBoxDefaultFileName.Text;
						if (sfd1.ShowDialog() != DialogResult.OK || sfd1.FileName.Length <= 0)
						{
							break;
						}
						string extension = Path.GetExtension(sfd1.FileName).ToLower();
						if (extension == ".rtf")
						{
							// The one-argument SaveFile writes rich text format.
							Rtb.SaveFile(sfd1.FileName);
							break;
						}
						if (extension == ".txt")
						{
							Rtb.SaveFile(sfd1.FileName, RichTextBoxStreamType.PlainText);
							break;
						}
						// Other extensions save nothing and show no message.
						if (!(extension == ".htm") && !(extension == ".html"))
						{
							break;
						}
						try
						{
							// Only the HTML branch of Save is guarded, so this is the only save
							// failure that shows a message.
							string html = Rtb.GetHTML(true, true);
							FileUtil.FileWriteAllText(sfd1.FileName, html);
						}
						catch
						{
							MessageBox.Show("There was an error saving the file: " + sfd1.FileName);
						}
						break;
					}
				case "Font":
					if (Rtb.SelectionFont != null)
					{
						fontDialog1.Font = Rtb.SelectionFont;
					}
					else
					{
						fontDialog1.Font = Rtb.Font;
					}
					if (fontDialog1.ShowDialog() != DialogResult.OK)
					{
						break;
					}
					// This repeats the null test made before the dialog. With a mixed selection,
					// the chosen font goes to the whole box.
					if (Rtb.SelectionFont != null)
					{
						Rtb.SelectionFont = fontDialog1.Font;
					}
					else
					{
						Rtb.Font = fontDialog1.Font;
					}
					break;
				case "Color":
					// Cancel leaves the selection colour unchanged.
					colorDialog1.Color = Rtb.SelectionColor;
					if (colorDialog1.ShowDialog() == DialogResult.OK)
					{
						Rtb.SelectionColor = colorDialog1.Color;
					}
					break;
				case "Parse":
					ParseRtbAndColorize();
					break;
				case "Display in Ascii":
					// The Ascii and Sexify buttons produce the same output: the buffer appended
					// unchanged as plain text.
					Rtb.Clear();
					// A null buffer returns early and skips UpdateToolbar at the end.
					if (TextBuffer == null)
					{
						return;
					}
					Rtb.AppendText(TextBuffer);
					break;
				case "Display Telnet Escape Strings":
					displayInTelnetEscapeStrings();
					break;
				case "Display Binary Data":
					displayInBinary();
					break;
				case "Display in Sexify format":
					Rtb.Clear();
					if (TextBuffer == null)
					{
						return;
					}
					Rtb.AppendText(TextBuffer);
					break;
				case "Display Vt100 Format":
					Rtb.Clear();
					if (TextBuffer == null)
					{
						return;
					}
					// In the cleared box, text is inserted at the end until an ESC[J builds the 25
					// blank rows that row-and-column moves can address.
					emulate(TextBuffer);
					break;
			}
			// Resyncs the toggle buttons with the selection after every action.
			UpdateToolbar();
		}

		public void displayInTelnetEscapeStrings()
		{
			Rtb.Clear();
			if (TextBuffer == null)
			{
				return;
			}
			// Each ESC starts a new line and is itself not shown.
			string[] array = TextBuffer.Split(Escape);
			// Example: "a", ESC, "[1mb" gives the lines "a" and "[1mb". A leading ESC gives an
			// empty first line.
			foreach (string value in array)
			{
				Rtb.AppendText(value + "\n");
			}
		}

		public void displayInBinary()
		{
			Rtb.Clear();
			if (TextBuffer != null)
			{
				// Uses the string hex dump, so the ShowData1 and LogData1 checks apply here too.
				RcvRawData(TextBuffer);
			}
		}

		public void emulate(string S)
		{
			// Sets the colour at the caret before any text is pasted.
			Rtb.SelectionColor = CurrentForeColor;
			processInputString(S);
			// After the run, the character following the last write is selected and coloured
			// Fuchsia to mark the cursor. insertIndex then returns to 0, so the next call starts
			// at the top left.
			Rtb.SelectionLength = 1;
			Rtb.SelectionColor = Color.Fuchsia;
			insertIndex = 0;
		}

		public void ParseRtbAndColorize()
		{
			string[] lines = Rtb.Text.Split('\n');
			// A single line is left untouched. Otherwise the box is cleared and rebuilt line by
			// line.
			if (lines.Length < 2)
			{
				return;
			}
			// Clearing first means any line that reformatlines drops is gone from the box for
			// good.
			Rtb.Clear();
			_ = Rtb.SelectionStart;
			for (int i = 0; i < lines.Length; i++)
			{
				int titleIndex = lines[i].IndexOf("<title>");
				// Because the test is titleIndex > 0, a line that starts with "<title>" goes to
				// reformatlines instead.
				if (titleIndex > 0)
				{
					// Keeps only the text before "<title>", drawn in White and followed by a
					// newline.
					ColorPaste(lines[i].Substring(0, titleIndex), Color.White);
					Rtb.AppendText("\n");
				}
				else
				{
					reformatlines(lines[i]);
				}
			}
		}

		public void reformatlines(string stringToParse)
		{
			string[] fields = stringToParse.Split(';');
			// Only lines with exactly five ';' fields and a four-character first field are written
			// back. Every other line, and one whose first field is not a number, is dropped from
			// the rebuilt text.
			if (fields.Length == 5 && fields[0].Length == 4 && int.TryParse(fields[0], out int num))
			{
				string item = fields[2];
				string item2 = fields[3];
				string item3 = fields[4];
				string item4 = fields[1];
				// Fields are written in source order, each in its own colour, with '>' after the
				// fourth.
				ColorPaste(num + " ", Color.Lime);
				ColorPaste(item4 + " ", Color.Cyan);
				ColorPaste(item + "   ", Color.Fuchsia);
				ColorPaste(item2 + ">  ", Color.White);
				ColorPaste(item3, Color.AntiqueWhite);
				Rtb.AppendText("\n");
				// Repaints after each rebuilt line, so the text appears while parsing goes on.
				Rtb.Refresh();
			}
		}

		public void ColorPaste(string PasteString, Color PasteColor)
		{
			// Unlike addColorText, this inserts at the caret rather than at the end, and it never
			// trims the box.
			int length = PasteString.Length;
			int selectionStart = Rtb.SelectionStart;
			// Inserts at the caret through the clipboard, replacing its contents, then colours
			// exactly the inserted length.
			Clipboard.SetText(PasteString);
			Rtb.Paste();
			Rtb.SelectionStart = selectionStart;
			Rtb.SelectionLength = length;
			Rtb.SelectionColor = PasteColor;
			Rtb.SelectionStart = selectionStart + length;
		}

		/// <summary>
		/// Same as the two-argument version, plus the font for the inserted text.
		/// </summary>
		public void ColorPaste(string PasteString, Color PasteColor, Font PasteFont)
		{
			int length = PasteString.Length;
			int selectionStart = Rtb.SelectionStart;
			Clipboard.SetText(PasteString);
			Rtb.Paste();
			Rtb.SelectionStart = selectionStart;
			Rtb.SelectionLength = length;
			Rtb.SelectionColor = PasteColor;
			Rtb.SelectionFont = PasteFont;
			Rtb.SelectionStart = selectionStart + length;
		}

		private void richTextBox1_SelectionChanged(object sender, EventArgs e)
		{
			// While HtmlRichTextBox reports InternalUpdating, selection changes do not refresh the
			// toolbar.
			if (!Rtb.InternalUpdating)
			{
				UpdateToolbar();
			}
		}

		public void UpdateToolbar()
		{
			// Falls back to Rtb.Font when a mixed selection leaves SelectionFont null, so the
			// style buttons then show the box's base font.
			Font font = ((Rtb.SelectionFont == null) ? Rtb.Font : Rtb.SelectionFont);
			tbbBold.Pushed = font.Bold;
			tbbItalic.Pushed = font.Italic;
			tbbUnderline.Pushed = font.Underline;
			tbbStrikeout.Pushed = font.Strikeout;
			tbbLeft.Pushed = Rtb.SelectionAlignment == HorizontalAlignment.Left;
			tbbCenter.Pushed = Rtb.SelectionAlignment == HorizontalAlignment.Center;
			tbbRight.Pushed = Rtb.SelectionAlignment == HorizontalAlignment.Right;
			tbbSuperScript.Pushed = Rtb.IsSuperScript();
			tbbSubScript.Pushed = Rtb.IsSubScript();
		}

		private void checkBoxShowToolStrip_CheckedChanged(object sender, EventArgs e)
		{
			tb1.Visible = checkBoxShowToolStrip.Checked;
		}

		public void ClearTerminalScreen()
		{
			Rtb.Clear();
			// 25 rows of 81 characters make 2025 in all. A move to offset 2025 still writes, at
			// the very end, while any offset beyond it is skipped by pasteText.
			for (int i = 0; i < 25; i++)
			{
				// 25 rows of exactly 80 spaces give pasteText fixed cells to overwrite. The row
				// width must stay in step with NumberOfCharactersPerLine.
				Rtb.AppendText("                                                                                \n");
			}
		}

		public void processInputString(string InputString)
		{
			// Text before the first ESC is pasted as plain text. Empty segments are skipped.
			string[] array = InputString.Split('\u001b');
			string parameters = "";
			string textToPaste = "";
			char command = '\u0001';
			// Every segment after the first starts just past an ESC, so a '[' there marks a CSI
			// sequence. A segment that does not start with '[' is pasted whole, including its
			// first character.
			foreach (string segment in array)
			{
				textToPaste = segment;
				if (segment.Length == 0)
				{
					continue;
				}
				if (segment[0] == '[')
				{
					for (int j = 1; j < segment.Length; j++)
					{
						// The first character above '@' ends a CSI sequence, and everything
						// between '[' and it is the parameter list. Example: "[1;31mHello" gives
						// command 'm' and parameters "1;31", then pastes "Hello". A '[' segment
						// with no such character is dropped whole.
						if (segment[j] > '@')
						{
							command = segment[j];
							parameters = segment.Substring(1, j - 1);
							ProcessCommandString(command, parameters);
							if (segment.Length > j)
							{
								textToPaste = segment.Substring(j + 1);
								pasteText(textToPaste);
							}
							break;
						}
					}
				}
				else
				{
					pasteText(segment);
				}
			}
		}

		public void pasteText(string S)
		{
			// When insertIndex lies past the end of the text, nothing is written and insertIndex
			// does not advance.
			if (insertIndex <= Rtb.Text.Length)
			{
				// Clearing first drops every earlier clipboard format before S goes on as text.
				Clipboard.Clear();
				Clipboard.SetDataObject(S);
				// The run is formatted in the hidden box with the VT100 font and current colours,
				// then copied, so the paste into Rtb carries that formatting. This replaces
				// whatever was on the clipboard.
				richTextBoxDummy.Clear();
				richTextBoxDummy.Font = Vt100Font;
				richTextBoxDummy.Paste();
				richTextBoxDummy.SelectAll();
				// Reverse video swaps foreground and background for this run only. The stored
				// colours are left unchanged.
				if (ReverseVideo)
				{
					richTextBoxDummy.SelectionColor = CurrentBackColor;
					richTextBoxDummy.SelectionBackColor = CurrentForeColor;
				}
				else
				{
					richTextBoxDummy.SelectionColor = CurrentForeColor;
					richTextBoxDummy.SelectionBackColor = CurrentBackColor;
				}
				richTextBoxDummy.Copy();
				Rtb.SelectionStart = insertIndex;
				// Selecting S.Length characters before pasting overwrites cells in place, as a
				// terminal does, instead of inserting and pushing later text right.
				Rtb.SelectionLength = S.Length;
				Rtb.Paste();
				// Example: after ESC[2;5H, insertIndex is 85. Pasting "abc" then overwrites
				// offsets 85 to 87 and leaves insertIndex at 88, ready for the next run.
				insertIndex += S.Length;
			}
		}

		public bool ProcessCommandString(char Command, string parameters)
		{
			// The caller ignores the result. Every path returns false except the '?'-prefixed 'r'
			// case, which returns true from ProcessRestoreDECSET.
			switch (Command)
			{
				case 'c':
					ProcessDeviceAttributes(parameters);
					break;
				case 'm':
					ProcessSGR(parameters);
					break;
				case 'h':
				// 'h', 'l' and 's' are recognised but change nothing.
				case 'l':
					return false;
				case 'r':
					if (parameters.Length > 0 && parameters[0] == '?')
					{
						return ProcessRestoreDECSET(parameters, Command);
					}
					ProcessSetScrollingRegion(parameters);
					break;
				case 's':
					return false;
				case 'n':
					ProcessDeviceStatusReport(parameters);
					break;
				// The letters A to F reach the same handler as H and f, which only acts on a
				// two-value parameter list.
				case 'A':
				case 'B':
				case 'C':
				case 'D':
				case 'E':
				case 'F':
					ProcessCursorMove(parameters);
					break;
				case 'H':
					ProcessCursorMove(parameters);
					break;
				case 'f':
					ProcessCursorMove(parameters);
					break;
				case 'J':
					// Any J parameter clears the whole screen and rebuilds the 25 blank rows.
					ProcessEraseInDisplay(parameters);
					break;
				case 'K':
					ProcessEraseInLine(parameters);
					break;
				case 'L':
					ProcessInsertLines(parameters);
					break;
				case 'M':
					ProcessDeleteLines(parameters);
					break;
				default:
					return false;
			}
			return false;
		}

		public static Font ChangeFont(Font font, float fontSize, FontStyle Style)
		{
			if (font != null)
			{
				_ = font.Size;
				// Keeps the name, unit, character set and vertical flag, and changes only size and
				// style. A null font is returned as null.
				font = new Font(font.Name, fontSize, Style, font.Unit, font.GdiCharSet, font.GdiVerticalFont);
			}
			return font;
		}

		private void reverseTextColor()
		{
			ReverseVideo = !ReverseVideo;
		}

		private void resetDisplayDefaults()
		{
			// CurrentFontSize keeps its value through a reset.
			ReverseVideo = false;
			CurrentFontStyle = FontStyle.Regular;
			CurrentForeColor = Color.Cyan;
			CurrentBackColor = Color.Black;
		}

		protected void ProcessSGR(string param)
		{
			// An empty parameter list, as in ESC[m, splits into one empty value, so it resets the
			// same way as ESC[0m.
			string[] array = param.Split(';');
			int code = 0;
			foreach (string s in array)
			{
				// Each ';'-separated value must parse as an integer; Convert.ToInt32 throws on
				// anything else. An empty value counts as 0.
				code = s.Length == 0 ? 0 : Convert.ToInt32(s);
				switch (code)
				{
					case 0:
						resetDisplayDefaults();
						break;
					case 1:
						// Bold and underline replace the style rather than adding to it, so "1;4"
						// leaves only underline.
						CurrentFontStyle = FontStyle.Bold;
						break;
					case 2:
						// Codes 2, 24 and 28 reset all attributes, the same as 0.
						resetDisplayDefaults();
						break;
					case 4:
						CurrentFontStyle = FontStyle.Underline;
						break;
					case 7:
						reverseTextColor();
						break;
					case 24:
						resetDisplayDefaults();
						break;
					case 28:
						resetDisplayDefaults();
						break;
					case 30:
						CurrentForeColor = Color.Black;
						break;
					case 31:
						CurrentForeColor = Color.Red;
						break;
					case 32:
						CurrentForeColor = Color.Lime;
						break;
					case 33:
						CurrentForeColor = Color.Yellow;
						break;
					case 34:
						CurrentForeColor = Color.Blue;
						break;
					case 35:
						CurrentForeColor = Color.Magenta;
						break;
					case 36:
						CurrentForeColor = Color.Cyan;
						break;
					case 37:
						CurrentForeColor = Color.White;
						break;
					case 40:
						CurrentBackColor = Color.Black;
						break;
					case 41:
						CurrentBackColor = Color.Red;
						break;
					case 42:
						CurrentBackColor = Color.Lime;
						break;
					case 43:
						CurrentBackColor = Color.Yellow;
						break;
					case 44:
						CurrentBackColor = Color.Blue;
						break;
					case 45:
						CurrentBackColor = Color.Magenta;
						break;
					case 46:
						CurrentBackColor = Color.Cyan;
						break;
					case 47:
						CurrentBackColor = Color.White;
						break;
					// Codes 50 to 56 map to point sizes 12 to 28.
					case 50:
						CurrentFontSize = 12f;
						break;
					case 51:
						CurrentFontSize = 14f;
						break;
					case 52:
						CurrentFontSize = 16f;
						break;
					case 53:
						CurrentFontSize = 18f;
						break;
					case 54:
						CurrentFontSize = 20f;
						break;
					case 55:
						CurrentFontSize = 24f;
						break;
					case 56:
						CurrentFontSize = 28f;
						break;
				}
			}
		}

		/// <summary>
		/// Empty here. A derived class can override it, because it is virtual.
		/// </summary>
		protected virtual void ProcessDeviceAttributes(string param)
		{
		}

		protected virtual void ProcessDeviceStatusReport(string param)
		{
		}

		protected void ProcessCursorMove(string parameters)
		{
			string[] array = parameters.Split(';');
			// Only the two-value "row;col" form moves the cursor. A bare "ESC[H" or the one-value
			// moves A to F leave insertIndex unchanged.
			if (array.Length != 2)
			{
				return;
			}
			// Math.Max turns 0 or a negative value into 1. A non-numeric value makes
			// Convert.ToInt32 throw.
			int row = Math.Max(1, array[0].Length == 0 ? 1 : Convert.ToInt32(array[0]));
			int column = Math.Max(1, array[1].Length == 0 ? 1 : Convert.ToInt32(array[1]));
			// Row and column are 1-based (an empty or 0 one counts as 1), and each screen row takes
			// 81 characters: 80 cells plus the newline written by ClearTerminalScreen. Example:
			// "2;5" gives (2-1)*81 + 5-1 = 85.
			insertIndex = (row - 1) * NumberOfCharactersPerLine + column - 1;
			// Stored as the raw strings, before any clamping.
			cursorLinePosition = array[0];
			cursorRowPosition = array[1];
		}

		protected void ProcessEraseInDisplay(string param)
		{
			ClearTerminalScreen();
		}

		private void ProcessEraseInLine(string param)
		{
		}

		protected void SaveCursor()
		{
		}

		protected void RestoreCursor()
		{
		}

		protected void Index()
		{
		}

		protected void ReverseIndex()
		{
		}

		protected void ProcessSetScrollingRegion(string param)
		{
		}

		protected void ProcessNextLine()
		{
		}

		private bool ProcessDECSETMulti(string param, char code)
		{
			return true;
		}

		/// <summary>
		/// Returns true for "25" and "1" and false for anything else. No state changes.
		/// </summary>
		public bool ProcessDECSET(string param, char code)
		{
			if (param == "25")
			{
				return true;
			}
			if (param == "1")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true for "4" and "20" and false for anything else. No state changes.
		/// </summary>
		public bool ProcessSetMode(string param, char code)
		{
			if (param == "4")
			{
				return true;
			}
			if (param == "20")
			{
				return true;
			}
			return false;
		}

		public bool ProcessSaveDECSET(string param, char code)
		{
			return true;
		}

		public bool ProcessRestoreDECSET(string param, char code)
		{
			return true;
		}

		protected void ProcessInsertLines(string param)
		{
		}

		protected void ProcessDeleteLines(string param)
		{
		}

		private void moveTextToBufferToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Copies only the plain text, without formatting. The display buttons later redraw the
			// box from this copy.
			TextBuffer = Rtb.Text;
		}

		public void SetVt100Font()
		{
			FontDialog fontDialog = new FontDialog();
			fontDialog.Font = Vt100Font;
			// Cancel keeps the current font. On OK the sample box also shows the new font.
			if (fontDialog.ShowDialog() != DialogResult.Cancel)
			{
				Vt100Font = fontDialog.Font;
				richTextBoxDummy.Font = Vt100Font;
			}
		}

		private void richTextBoxDummy_DoubleClick(object sender, EventArgs e)
		{
			richTextBoxDummy.SelectAll();
			// The clipboard holds the sample text while the font dialog runs.
			richTextBoxDummy.Cut();
			SetVt100Font();
			// Puts the sample text back after the dialog closes.
			richTextBoxDummy.Paste();
		}

		private void panelSettings_DoubleClick(object sender, EventArgs e)
		{
			panelSettings.Visible = !panelSettings.Visible;
		}

		private void buttonApplySettings_Click(object sender, EventArgs e)
		{
			if (SaveLogSettings != null)
			{
				SaveLogSettings(serializeTool());
				// The directory field is only updated when a handler is attached. The serialized
				// string already carries the text box value.
				DefaultLogDirectory = textBoxDefaultDirectory.Text;
			}
		}

		public string serializeTool()
		{
			// Field order is the contract with DeSerialize, which reads by position.
			// checkBoxLogData1 appears twice, at positions 4 and 8, and DeSerialize loads it twice
			// to match. Values come from the text boxes and checkboxes, not the fields. A comma
			// inside any text box shifts every later field.
			return PackerVersion + "," + textBoxDefaultDirectory.Text + "," + textBoxDefaultFileName.Text + "," + textBoxDefaultFileType.Text + "," + checkBoxLogData1.Checked + "," + checkBoxLogErrors.Checked + "," + checkBoxLogEvents.Checked + "," + checkBoxLogEventData.Checked + "," + checkBoxLogData1.Checked + "," + checkBoxShowErrors.Checked + "," + checkBoxShowEvents.Checked + "," + checkBoxShowEventData.Checked + "," + checkBoxShowData1.Checked + "," + checkBoxShowToolStrip.Checked + "," + checkBox2.Checked + "," + checkBox1.Checked + "," + checkBoxWordWrap.Checked + "," + NudMaxLinesToDisplay.Value;
		}

		public bool DeSerialize(string MasterSettingsString)
		{
			try
			{
				int num = 0;
				if (MasterSettingsString == null)
				{
					return false;
				}
				// Example: a string from serializeTool has 18 fields, indexes 0 to 17, and
				// NudMaxLinesToDisplay is read last, at index 17.
				string[] array = MasterSettingsString.Split(',');
				// Fewer than 10 fields is rejected before anything changes. A longer string that
				// ends early stops part way, and the controls read so far keep their new values.
				if (array.Length < 10)
				{
					return false;
				}
				// Position 0 holds PackerVersion and is not read back.
				_ = array[0];
				num++;
				textBoxDefaultDirectory.Text = array[num];
				num++;
				// Each num == array.Length test stops before an index that does not exist. The
				// method then returns false, and the fields before it stay applied.
				if (num == array.Length)
				{
					return false;
				}
				// DefaultLogDirectory follows the text box as soon as the second field is read.
				DefaultLogDirectory = textBoxDefaultDirectory.Text;
				textBoxDefaultFileName.Text = array[num];
				num++;
				if (num == array.Length)
				{
					return false;
				}
				textBoxDefaultFileType.Text = array[num];
				num++;
				if (num == array.Length)
				{
					return false;
				}
				SafeLoader.Load(checkBoxLogData1, array[num]);
				num++;
				if (num == array.Length)
				{
					return false;
				}
				SafeLoader.Load(checkBoxLogErrors, array[num]);
				num++;
				if (num == array.Length)
				{
					return false;
				}
				SafeLoader.Load(checkBoxLogEvents, array[num]);
				num++;
				if (num == array.Length)
				{
					return false;
				}
				SafeLoader.Load(checkBoxLogEventData, array[num]);
				num++;
				if (num == array.Length)
				{
					return false;
				}
				SafeLoader.Load(checkBoxLogData1, array[num]);
				num++;
				if (num == array.Length)
				{
					return false;
				}
				SafeLoader.Load(checkBoxShowErrors, array[num]);
				num++;
				if (num == array.Length)
				{
					return false;
				}
				SafeLoader.Load(checkBoxShowEvents, array[num]);
				num++;
				if (num == array.Length)
				{
					return false;
				}
				SafeLoader.Load(checkBoxShowEventData, array[num]);
				num++;
				if (num == array.Length)
				{
					return false;
				}
				SafeLoader.Load(checkBoxShowData1, array[num]);
				num++;
				if (num == array.Length)
				{
					return false;
				}
				SafeLoader.Load(checkBoxShowToolStrip, array[num]);
				num++;
				if (num == array.Length)
				{
					return false;
				}
				SafeLoader.Load(checkBox2, array[num]);
				num++;
				if (num == array.Length)
				{
					return false;
				}
				SafeLoader.Load(checkBox1, array[num]);
				num++;
				if (num == array.Length)
				{
					return false;
				}
				SafeLoader.Load(checkBoxWordWrap, array[num]);
				num++;
				if (num == array.Length)
				{
					return false;
				}
				SafeLoader.Load(NudMaxLinesToDisplay, array[num]);
				return true;
			}
			catch (Exception)
			{
				// Any exception returns false, and controls already set keep their new values.
				return false;
			}
		}

		private void checkBoxWordWrap_CheckedChanged(object sender, EventArgs e)
		{
			// A click sets both the field and the box's wrapping in one step.
			WordWrap = (Rtb.WordWrap = checkBoxWordWrap.Checked);
		}

		protected override void Dispose(bool disposing)
		{
			// Releases the designer container, and with it the context menu, the tooltip and the
			// image list, before the base control is disposed.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: the toolbar at the top, the display filling the middle, and the hidden
		/// settings panel docked at the bottom. It also wires the context-menu and checkbox
		/// handlers and sets the ToolTipText values that tb1_ButtonClick matches. The log
		/// checkboxes start unchecked and the show checkboxes checked.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogMasterRichTextBox));
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clearAllTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showHideToolBarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showEventLogSettingsBoxToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveHighLightedTextToFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveEntireLogToFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.startFileStreamToToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.stopStartFileStreamTocSelvidorFilesSelvidorLogDateTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.applySettingsAsDefaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.moveTextToBufferToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.panelSettings = new System.Windows.Forms.Panel();
			this.checkBoxWordWrap = new System.Windows.Forms.CheckBox();
			this.richTextBoxDummy = new System.Windows.Forms.RichTextBox();
			this.buttonApplySettings = new System.Windows.Forms.Button();
			this.label7 = new System.Windows.Forms.Label();
			this.textBoxDefaultFileType = new System.Windows.Forms.TextBox();
			this.textBoxDefaultFileName = new System.Windows.Forms.TextBox();
			this.textBoxDefaultDirectory = new System.Windows.Forms.TextBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.checkBoxShowToolStrip = new System.Windows.Forms.CheckBox();
			this.checkBoxShowData1 = new System.Windows.Forms.CheckBox();
			this.NudMaxLinesToDisplay = new System.Windows.Forms.NumericUpDown();
			this.checkBoxLogEventData = new System.Windows.Forms.CheckBox();
			this.RTBTemp = new System.Windows.Forms.RichTextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.checkBoxLogErrors = new System.Windows.Forms.CheckBox();
			this.checkBoxLogEvents = new System.Windows.Forms.CheckBox();
			this.checkBoxShowEventData = new System.Windows.Forms.CheckBox();
			this.checkBoxLogData1 = new System.Windows.Forms.CheckBox();
			this.checkBoxShowEvents = new System.Windows.Forms.CheckBox();
			this.checkBoxShowErrors = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.fontDialog1 = new System.Windows.Forms.FontDialog();
			this.imgList = new System.Windows.Forms.ImageList(this.components);
			this.sfd1 = new System.Windows.Forms.SaveFileDialog();
			this.ofd1 = new System.Windows.Forms.OpenFileDialog();
			this.colorDialog1 = new System.Windows.Forms.ColorDialog();
			this.tb1 = new System.Windows.Forms.ToolBar();
			this.tbbSeparator0 = new System.Windows.Forms.ToolBarButton();
			this.tbbOpen = new System.Windows.Forms.ToolBarButton();
			this.tbbSave = new System.Windows.Forms.ToolBarButton();
			this.tbbSeparator1 = new System.Windows.Forms.ToolBarButton();
			this.tbbLeft = new System.Windows.Forms.ToolBarButton();
			this.tbbRight = new System.Windows.Forms.ToolBarButton();
			this.tbbCenter = new System.Windows.Forms.ToolBarButton();
			this.tbbParse = new System.Windows.Forms.ToolBarButton();
			this.tbbSeparator3 = new System.Windows.Forms.ToolBarButton();
			this.tbbBold = new System.Windows.Forms.ToolBarButton();
			this.tbbItalic = new System.Windows.Forms.ToolBarButton();
			this.tbbUnderline = new System.Windows.Forms.ToolBarButton();
			this.tbbSeparator4 = new System.Windows.Forms.ToolBarButton();
			this.tbbStrikeout = new System.Windows.Forms.ToolBarButton();
			this.tbbSeparator5 = new System.Windows.Forms.ToolBarButton();
			this.tbbSuperScript = new System.Windows.Forms.ToolBarButton();
			this.tbbSubScript = new System.Windows.Forms.ToolBarButton();
			this.tbbSeparator6 = new System.Windows.Forms.ToolBarButton();
			this.tbbFont = new System.Windows.Forms.ToolBarButton();
			this.tbbColor = new System.Windows.Forms.ToolBarButton();
			this.TbDisplayInAscii = new System.Windows.Forms.ToolBarButton();
			this.TsbDisplayTelnetcmds = new System.Windows.Forms.ToolBarButton();
			this.TbDisplayBinarydata = new System.Windows.Forms.ToolBarButton();
			this.TbDisplaySexify = new System.Windows.Forms.ToolBarButton();
			this.TbDisplayInVT100Format = new System.Windows.Forms.ToolBarButton();
			this.Rtb = new HtmlRichText.HtmlRichTextBox();
			this.contextMenuStrip1.SuspendLayout();
			this.panelSettings.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.NudMaxLinesToDisplay).BeginInit();
			base.SuspendLayout();
			this.contextMenuStrip1.Font = new System.Drawing.Font("Times New Roman", 14.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[12] { this.copyToolStripMenuItem, this.pasteToolStripMenuItem, this.cutToolStripMenuItem, this.clearAllTextToolStripMenuItem, this.showHideToolBarToolStripMenuItem, this.showEventLogSettingsBoxToolStripMenuItem, this.saveHighLightedTextToFileToolStripMenuItem, this.saveEntireLogToFileToolStripMenuItem, this.startFileStreamToToolStripMenuItem, this.stopStartFileStreamTocSelvidorFilesSelvidorLogDateTimeToolStripMenuItem, this.applySettingsAsDefaultToolStripMenuItem, this.moveTextToBufferToolStripMenuItem });
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(585, 364);
			this.copyToolStripMenuItem.Image = (System.Drawing.Image)resources.GetObject("copyToolStripMenuItem.Image");
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this.copyToolStripMenuItem.Size = new System.Drawing.Size(584, 30);
			this.copyToolStripMenuItem.Text = "Copy";
			this.copyToolStripMenuItem.Click += new System.EventHandler(copyToolStripMenuItem_Click);
			this.pasteToolStripMenuItem.Image = (System.Drawing.Image)resources.GetObject("pasteToolStripMenuItem.Image");
			this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
			this.pasteToolStripMenuItem.Size = new System.Drawing.Size(584, 30);
			this.pasteToolStripMenuItem.Text = "Paste";
			this.pasteToolStripMenuItem.Click += new System.EventHandler(pasteToolStripMenuItem_Click);
			this.cutToolStripMenuItem.Image = (System.Drawing.Image)resources.GetObject("cutToolStripMenuItem.Image");
			this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
			this.cutToolStripMenuItem.Size = new System.Drawing.Size(584, 30);
			this.cutToolStripMenuItem.Text = "Cut";
			this.cutToolStripMenuItem.Click += new System.EventHandler(cutToolStripMenuItem_Click);
			this.clearAllTextToolStripMenuItem.Image = (System.Drawing.Image)resources.GetObject("clearAllTextToolStripMenuItem.Image");
			this.clearAllTextToolStripMenuItem.Name = "clearAllTextToolStripMenuItem";
			this.clearAllTextToolStripMenuItem.Size = new System.Drawing.Size(584, 30);
			this.clearAllTextToolStripMenuItem.Text = "Clear All Text";
			this.clearAllTextToolStripMenuItem.Click += new System.EventHandler(clearAllTextToolStripMenuItem_Click);
			this.showHideToolBarToolStripMenuItem.Name = "showHideToolBarToolStripMenuItem";
			this.showHideToolBarToolStripMenuItem.Size = new System.Drawing.Size(584, 30);
			this.showHideToolBarToolStripMenuItem.Text = "Show/Hide ToolBar";
			this.showHideToolBarToolStripMenuItem.Click += new System.EventHandler(showHideToolBarToolStripMenuItem_Click);
			this.showEventLogSettingsBoxToolStripMenuItem.Name = "showEventLogSettingsBoxToolStripMenuItem";
			this.showEventLogSettingsBoxToolStripMenuItem.Size = new System.Drawing.Size(584, 30);
			this.showEventLogSettingsBoxToolStripMenuItem.Text = "Show/Hide Event Log Settings Box";
			this.showEventLogSettingsBoxToolStripMenuItem.Click += new System.EventHandler(showEventLogSettingsBoxToolStripMenuItem_Click);
			this.saveHighLightedTextToFileToolStripMenuItem.Image = (System.Drawing.Image)resources.GetObject("saveHighLightedTextToFileToolStripMenuItem.Image");
			this.saveHighLightedTextToFileToolStripMenuItem.Name = "saveHighLightedTextToFileToolStripMenuItem";
			this.saveHighLightedTextToFileToolStripMenuItem.Size = new System.Drawing.Size(584, 30);
			this.saveHighLightedTextToFileToolStripMenuItem.Text = "Save HighLighted Text to File";
			this.saveHighLightedTextToFileToolStripMenuItem.Click += new System.EventHandler(saveHighLightedTextToFileToolStripMenuItem_Click);
			this.saveEntireLogToFileToolStripMenuItem.Image = (System.Drawing.Image)resources.GetObject("saveEntireLogToFileToolStripMenuItem.Image");
			this.saveEntireLogToFileToolStripMenuItem.Name = "saveEntireLogToFileToolStripMenuItem";
			this.saveEntireLogToFileToolStripMenuItem.Size = new System.Drawing.Size(584, 30);
			this.saveEntireLogToFileToolStripMenuItem.Text = "Save To Default File \"c:\\Selvidor Files\\Log Files\\ + Date Time\"";
			this.saveEntireLogToFileToolStripMenuItem.Click += new System.EventHandler(saveEntireLogToFileToolStripMenuItem_Click);
			this.startFileStreamToToolStripMenuItem.Image = (System.Drawing.Image)resources.GetObject("startFileStreamToToolStripMenuItem.Image");
			this.startFileStreamToToolStripMenuItem.Name = "startFileStreamToToolStripMenuItem";
			this.startFileStreamToToolStripMenuItem.Size = new System.Drawing.Size(584, 30);
			this.startFileStreamToToolStripMenuItem.Text = "Start File Stream to \"c:\\Selvidor Files\\Log Files\\+ Date Time\"";
			this.stopStartFileStreamTocSelvidorFilesSelvidorLogDateTimeToolStripMenuItem.Image = (System.Drawing.Image)resources.GetObject("stopStartFileStreamTocSelvidorFilesSelvidorLogDateTimeToolStripMenuItem.Image");
			this.stopStartFileStreamTocSelvidorFilesSelvidorLogDateTimeToolStripMenuItem.Name = "stopStartFileStreamTocSelvidorFilesSelvidorLogDateTimeToolStripMenuItem";
			this.stopStartFileStreamTocSelvidorFilesSelvidorLogDateTimeToolStripMenuItem.Size = new System.Drawing.Size(584, 30);
			this.stopStartFileStreamTocSelvidorFilesSelvidorLogDateTimeToolStripMenuItem.Text = "Stop File Stream to \"c:\\Selvidor Files\\Log Files\\+ Date Time\"";
			this.applySettingsAsDefaultToolStripMenuItem.Image = (System.Drawing.Image)resources.GetObject("applySettingsAsDefaultToolStripMenuItem.Image");
			this.applySettingsAsDefaultToolStripMenuItem.Name = "applySettingsAsDefaultToolStripMenuItem";
			this.applySettingsAsDefaultToolStripMenuItem.Size = new System.Drawing.Size(584, 30);
			this.applySettingsAsDefaultToolStripMenuItem.Text = "Apply Settings As Power On Default";
			this.applySettingsAsDefaultToolStripMenuItem.Click += new System.EventHandler(applySettingsAsDefaultToolStripMenuItem_Click);
			this.moveTextToBufferToolStripMenuItem.Name = "moveTextToBufferToolStripMenuItem";
			this.moveTextToBufferToolStripMenuItem.Size = new System.Drawing.Size(584, 30);
			this.moveTextToBufferToolStripMenuItem.Text = "MoveTextToBuffer";
			this.moveTextToBufferToolStripMenuItem.Click += new System.EventHandler(moveTextToBufferToolStripMenuItem_Click);
			this.panelSettings.AutoScroll = true;
			this.panelSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.panelSettings.BackColor = System.Drawing.SystemColors.ControlText;
			this.panelSettings.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelSettings.Controls.Add(this.checkBoxWordWrap);
			this.panelSettings.Controls.Add(this.richTextBoxDummy);
			this.panelSettings.Controls.Add(this.buttonApplySettings);
			this.panelSettings.Controls.Add(this.label7);
			this.panelSettings.Controls.Add(this.textBoxDefaultFileType);
			this.panelSettings.Controls.Add(this.textBoxDefaultFileName);
			this.panelSettings.Controls.Add(this.textBoxDefaultDirectory);
			this.panelSettings.Controls.Add(this.checkBox2);
			this.panelSettings.Controls.Add(this.checkBox1);
			this.panelSettings.Controls.Add(this.label6);
			this.panelSettings.Controls.Add(this.label5);
			this.panelSettings.Controls.Add(this.checkBoxShowToolStrip);
			this.panelSettings.Controls.Add(this.checkBoxShowData1);
			this.panelSettings.Controls.Add(this.NudMaxLinesToDisplay);
			this.panelSettings.Controls.Add(this.checkBoxLogEventData);
			this.panelSettings.Controls.Add(this.RTBTemp);
			this.panelSettings.Controls.Add(this.label8);
			this.panelSettings.Controls.Add(this.checkBoxLogErrors);
			this.panelSettings.Controls.Add(this.checkBoxLogEvents);
			this.panelSettings.Controls.Add(this.checkBoxShowEventData);
			this.panelSettings.Controls.Add(this.checkBoxLogData1);
			this.panelSettings.Controls.Add(this.checkBoxShowEvents);
			this.panelSettings.Controls.Add(this.checkBoxShowErrors);
			this.panelSettings.Controls.Add(this.label2);
			this.panelSettings.Controls.Add(this.label3);
			this.panelSettings.Controls.Add(this.label1);
			this.panelSettings.Controls.Add(this.label4);
			this.panelSettings.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelSettings.ForeColor = System.Drawing.Color.Black;
			this.panelSettings.Location = new System.Drawing.Point(0, 247);
			this.panelSettings.Name = "panelSettings";
			this.panelSettings.Size = new System.Drawing.Size(800, 240);
			this.panelSettings.TabIndex = 516;
			this.panelSettings.Visible = false;
			this.panelSettings.DoubleClick += new System.EventHandler(panelSettings_DoubleClick);
			this.checkBoxWordWrap.Appearance = System.Windows.Forms.Appearance.Button;
			this.checkBoxWordWrap.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.checkBoxWordWrap.Checked = true;
			this.checkBoxWordWrap.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxWordWrap.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.checkBoxWordWrap.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
			this.checkBoxWordWrap.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBoxWordWrap.Font = new System.Drawing.Font("Times New Roman", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.checkBoxWordWrap.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxWordWrap.Location = new System.Drawing.Point(286, 99);
			this.checkBoxWordWrap.MaximumSize = new System.Drawing.Size(90, 24);
			this.checkBoxWordWrap.MinimumSize = new System.Drawing.Size(90, 24);
			this.checkBoxWordWrap.Name = "checkBoxWordWrap";
			this.checkBoxWordWrap.Size = new System.Drawing.Size(90, 24);
			this.checkBoxWordWrap.TabIndex = 530;
			this.checkBoxWordWrap.Text = "Word Wrap";
			this.checkBoxWordWrap.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.checkBoxWordWrap.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.checkBoxWordWrap.UseCompatibleTextRendering = true;
			this.checkBoxWordWrap.UseVisualStyleBackColor = false;
			this.checkBoxWordWrap.CheckedChanged += new System.EventHandler(checkBoxWordWrap_CheckedChanged);
			this.richTextBoxDummy.Location = new System.Drawing.Point(286, 5);
			this.richTextBoxDummy.Name = "richTextBoxDummy";
			this.richTextBoxDummy.Size = new System.Drawing.Size(100, 26);
			this.richTextBoxDummy.TabIndex = 529;
			this.richTextBoxDummy.Text = "";
			this.richTextBoxDummy.DoubleClick += new System.EventHandler(richTextBoxDummy_DoubleClick);
			this.buttonApplySettings.BackColor = System.Drawing.Color.Yellow;
			this.buttonApplySettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonApplySettings.Font = new System.Drawing.Font("Times New Roman", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.buttonApplySettings.Location = new System.Drawing.Point(180, 5);
			this.buttonApplySettings.Name = "buttonApplySettings";
			this.buttonApplySettings.Size = new System.Drawing.Size(100, 26);
			this.buttonApplySettings.TabIndex = 528;
			this.buttonApplySettings.Text = "Apply settings";
			this.buttonApplySettings.UseVisualStyleBackColor = false;
			this.buttonApplySettings.Click += new System.EventHandler(buttonApplySettings_Click);
			this.label7.AutoSize = true;
			this.label7.BackColor = System.Drawing.Color.Black;
			this.label7.Font = new System.Drawing.Font("Times New Roman", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.label7.ForeColor = System.Drawing.Color.Aqua;
			this.label7.Location = new System.Drawing.Point(3, 200);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(112, 19);
			this.label7.TabIndex = 527;
			this.label7.Text = "Default File Type";
			this.textBoxDefaultFileType.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.textBoxDefaultFileType.Location = new System.Drawing.Point(121, 197);
			this.textBoxDefaultFileType.Name = "textBoxDefaultFileType";
			this.textBoxDefaultFileType.Size = new System.Drawing.Size(241, 29);
			this.textBoxDefaultFileType.TabIndex = 526;
			this.textBoxDefaultFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.textBoxDefaultFileName.Location = new System.Drawing.Point(121, 163);
			this.textBoxDefaultFileName.Name = "textBoxDefaultFileName";
			this.textBoxDefaultFileName.Size = new System.Drawing.Size(241, 29);
			this.textBoxDefaultFileName.TabIndex = 525;
			this.textBoxDefaultDirectory.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.textBoxDefaultDirectory.Location = new System.Drawing.Point(121, 129);
			this.textBoxDefaultDirectory.Name = "textBoxDefaultDirectory";
			this.textBoxDefaultDirectory.Size = new System.Drawing.Size(241, 29);
			this.textBoxDefaultDirectory.TabIndex = 524;
			this.checkBox2.Appearance = System.Windows.Forms.Appearance.Button;
			this.checkBox2.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.checkBox2.Checked = true;
			this.checkBox2.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox2.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.checkBox2.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
			this.checkBox2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBox2.Font = new System.Drawing.Font("Times New Roman", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.checkBox2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBox2.Location = new System.Drawing.Point(111, 100);
			this.checkBox2.MaximumSize = new System.Drawing.Size(80, 24);
			this.checkBox2.MinimumSize = new System.Drawing.Size(80, 24);
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.Size = new System.Drawing.Size(80, 24);
			this.checkBox2.TabIndex = 523;
			this.checkBox2.Text = "AutoParse";
			this.checkBox2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.checkBox2.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.checkBox2.UseCompatibleTextRendering = true;
			this.checkBox2.UseVisualStyleBackColor = false;
			this.checkBox1.Appearance = System.Windows.Forms.Appearance.Button;
			this.checkBox1.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.checkBox1.Checked = true;
			this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox1.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.checkBox1.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
			this.checkBox1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBox1.Font = new System.Drawing.Font("Times New Roman", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.checkBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBox1.Location = new System.Drawing.Point(201, 100);
			this.checkBox1.MaximumSize = new System.Drawing.Size(80, 24);
			this.checkBox1.MinimumSize = new System.Drawing.Size(80, 24);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(80, 24);
			this.checkBox1.TabIndex = 522;
			this.checkBox1.Text = "AutoLoad";
			this.checkBox1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.checkBox1.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.checkBox1.UseCompatibleTextRendering = true;
			this.checkBox1.UseVisualStyleBackColor = false;
			this.label6.AutoSize = true;
			this.label6.BackColor = System.Drawing.Color.Black;
			this.label6.Font = new System.Drawing.Font("Times New Roman", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.label6.ForeColor = System.Drawing.Color.Aqua;
			this.label6.Location = new System.Drawing.Point(2, 167);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(115, 19);
			this.label6.TabIndex = 521;
			this.label6.Text = "Default FileName";
			this.label5.AutoSize = true;
			this.label5.BackColor = System.Drawing.Color.Black;
			this.label5.Font = new System.Drawing.Font("Times New Roman", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.label5.ForeColor = System.Drawing.Color.Aqua;
			this.label5.Location = new System.Drawing.Point(2, 133);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(113, 19);
			this.label5.TabIndex = 520;
			this.label5.Text = "Default Directory";
			this.checkBoxShowToolStrip.Appearance = System.Windows.Forms.Appearance.Button;
			this.checkBoxShowToolStrip.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.checkBoxShowToolStrip.Checked = true;
			this.checkBoxShowToolStrip.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxShowToolStrip.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.checkBoxShowToolStrip.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
			this.checkBoxShowToolStrip.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBoxShowToolStrip.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.checkBoxShowToolStrip.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxShowToolStrip.Location = new System.Drawing.Point(3, 100);
			this.checkBoxShowToolStrip.MaximumSize = new System.Drawing.Size(100, 24);
			this.checkBoxShowToolStrip.MinimumSize = new System.Drawing.Size(100, 24);
			this.checkBoxShowToolStrip.Name = "checkBoxShowToolStrip";
			this.checkBoxShowToolStrip.Size = new System.Drawing.Size(100, 24);
			this.checkBoxShowToolStrip.TabIndex = 519;
			this.checkBoxShowToolStrip.Text = "Show ToolStrip";
			this.checkBoxShowToolStrip.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.checkBoxShowToolStrip.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.checkBoxShowToolStrip.UseCompatibleTextRendering = true;
			this.checkBoxShowToolStrip.UseVisualStyleBackColor = false;
			this.checkBoxShowToolStrip.CheckedChanged += new System.EventHandler(checkBoxShowToolStrip_CheckedChanged);
			this.checkBoxShowData1.Appearance = System.Windows.Forms.Appearance.Button;
			this.checkBoxShowData1.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.checkBoxShowData1.Checked = true;
			this.checkBoxShowData1.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxShowData1.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.checkBoxShowData1.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
			this.checkBoxShowData1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBoxShowData1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.checkBoxShowData1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxShowData1.Location = new System.Drawing.Point(216, 73);
			this.checkBoxShowData1.MaximumSize = new System.Drawing.Size(65, 24);
			this.checkBoxShowData1.MinimumSize = new System.Drawing.Size(65, 24);
			this.checkBoxShowData1.Name = "checkBoxShowData1";
			this.checkBoxShowData1.Size = new System.Drawing.Size(65, 24);
			this.checkBoxShowData1.TabIndex = 510;
			this.checkBoxShowData1.Text = "Show";
			this.checkBoxShowData1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.checkBoxShowData1.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.checkBoxShowData1.UseCompatibleTextRendering = true;
			this.checkBoxShowData1.UseVisualStyleBackColor = false;
			this.checkBoxShowData1.CheckedChanged += new System.EventHandler(checkBoxShowData1_CheckedChanged);
			this.NudMaxLinesToDisplay.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.NudMaxLinesToDisplay.Increment = new decimal(new int[4] { 50, 0, 0, 0 });
			this.NudMaxLinesToDisplay.Location = new System.Drawing.Point(3, 3);
			this.NudMaxLinesToDisplay.Maximum = new decimal(new int[4] { 10000, 0, 0, 0 });
			this.NudMaxLinesToDisplay.Minimum = new decimal(new int[4] { 20, 0, 0, 0 });
			this.NudMaxLinesToDisplay.Name = "NudMaxLinesToDisplay";
			this.NudMaxLinesToDisplay.Size = new System.Drawing.Size(55, 26);
			this.NudMaxLinesToDisplay.TabIndex = 517;
			this.NudMaxLinesToDisplay.Value = new decimal(new int[4] { 203, 0, 0, 0 });
			this.checkBoxLogEventData.Appearance = System.Windows.Forms.Appearance.Button;
			this.checkBoxLogEventData.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.checkBoxLogEventData.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.checkBoxLogEventData.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
			this.checkBoxLogEventData.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBoxLogEventData.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.checkBoxLogEventData.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxLogEventData.Location = new System.Drawing.Point(145, 48);
			this.checkBoxLogEventData.MaximumSize = new System.Drawing.Size(65, 24);
			this.checkBoxLogEventData.MinimumSize = new System.Drawing.Size(65, 24);
			this.checkBoxLogEventData.Name = "checkBoxLogEventData";
			this.checkBoxLogEventData.Size = new System.Drawing.Size(65, 24);
			this.checkBoxLogEventData.TabIndex = 511;
			this.checkBoxLogEventData.Text = "Log>Disk";
			this.checkBoxLogEventData.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.checkBoxLogEventData.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.checkBoxLogEventData.UseCompatibleTextRendering = true;
			this.checkBoxLogEventData.UseVisualStyleBackColor = false;
			this.checkBoxLogEventData.CheckedChanged += new System.EventHandler(checkBoxLogData2_CheckedChanged);
			this.RTBTemp.Location = new System.Drawing.Point(252, 76);
			this.RTBTemp.MaxLength = 8000;
			this.RTBTemp.Name = "RTBTemp";
			this.RTBTemp.Size = new System.Drawing.Size(22, 12);
			this.RTBTemp.TabIndex = 518;
			this.RTBTemp.Text = "";
			this.label8.AutoSize = true;
			this.label8.BackColor = System.Drawing.Color.Black;
			this.label8.Font = new System.Drawing.Font("Times New Roman", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.label8.ForeColor = System.Drawing.Color.White;
			this.label8.Location = new System.Drawing.Point(60, 5);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(110, 19);
			this.label8.TabIndex = 508;
			this.label8.Text = "<Max # of Lines";
			this.label8.MouseDown += new System.Windows.Forms.MouseEventHandler(label8_MouseDown);
			this.checkBoxLogErrors.Appearance = System.Windows.Forms.Appearance.Button;
			this.checkBoxLogErrors.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.checkBoxLogErrors.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.checkBoxLogErrors.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
			this.checkBoxLogErrors.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBoxLogErrors.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.checkBoxLogErrors.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxLogErrors.Location = new System.Drawing.Point(3, 48);
			this.checkBoxLogErrors.MaximumSize = new System.Drawing.Size(65, 24);
			this.checkBoxLogErrors.MinimumSize = new System.Drawing.Size(65, 24);
			this.checkBoxLogErrors.Name = "checkBoxLogErrors";
			this.checkBoxLogErrors.Size = new System.Drawing.Size(65, 24);
			this.checkBoxLogErrors.TabIndex = 506;
			this.checkBoxLogErrors.Text = "Log>Disk";
			this.checkBoxLogErrors.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.checkBoxLogErrors.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.checkBoxLogErrors.UseCompatibleTextRendering = true;
			this.checkBoxLogErrors.UseVisualStyleBackColor = false;
			this.checkBoxLogErrors.CheckedChanged += new System.EventHandler(checkBoxLogErrors_CheckedChanged);
			this.checkBoxLogEvents.Appearance = System.Windows.Forms.Appearance.Button;
			this.checkBoxLogEvents.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.checkBoxLogEvents.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.checkBoxLogEvents.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
			this.checkBoxLogEvents.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBoxLogEvents.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.checkBoxLogEvents.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxLogEvents.Location = new System.Drawing.Point(74, 48);
			this.checkBoxLogEvents.MaximumSize = new System.Drawing.Size(65, 24);
			this.checkBoxLogEvents.MinimumSize = new System.Drawing.Size(65, 24);
			this.checkBoxLogEvents.Name = "checkBoxLogEvents";
			this.checkBoxLogEvents.Size = new System.Drawing.Size(65, 24);
			this.checkBoxLogEvents.TabIndex = 507;
			this.checkBoxLogEvents.Text = "Log>Disk";
			this.checkBoxLogEvents.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.checkBoxLogEvents.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.checkBoxLogEvents.UseCompatibleTextRendering = true;
			this.checkBoxLogEvents.UseVisualStyleBackColor = false;
			this.checkBoxLogEvents.CheckedChanged += new System.EventHandler(checkBoxLogEvents_CheckedChanged);
			this.checkBoxShowEventData.Appearance = System.Windows.Forms.Appearance.Button;
			this.checkBoxShowEventData.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.checkBoxShowEventData.Checked = true;
			this.checkBoxShowEventData.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxShowEventData.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.checkBoxShowEventData.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
			this.checkBoxShowEventData.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBoxShowEventData.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.checkBoxShowEventData.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxShowEventData.Location = new System.Drawing.Point(145, 73);
			this.checkBoxShowEventData.MaximumSize = new System.Drawing.Size(65, 24);
			this.checkBoxShowEventData.MinimumSize = new System.Drawing.Size(65, 24);
			this.checkBoxShowEventData.Name = "checkBoxShowEventData";
			this.checkBoxShowEventData.Size = new System.Drawing.Size(65, 24);
			this.checkBoxShowEventData.TabIndex = 512;
			this.checkBoxShowEventData.Text = "Show";
			this.checkBoxShowEventData.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.checkBoxShowEventData.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.checkBoxShowEventData.UseCompatibleTextRendering = true;
			this.checkBoxShowEventData.UseVisualStyleBackColor = false;
			this.checkBoxShowEventData.CheckedChanged += new System.EventHandler(checkBoxShowData2_CheckedChanged);
			this.checkBoxLogData1.Appearance = System.Windows.Forms.Appearance.Button;
			this.checkBoxLogData1.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.checkBoxLogData1.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.checkBoxLogData1.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
			this.checkBoxLogData1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBoxLogData1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.checkBoxLogData1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxLogData1.Location = new System.Drawing.Point(216, 48);
			this.checkBoxLogData1.MaximumSize = new System.Drawing.Size(65, 24);
			this.checkBoxLogData1.MinimumSize = new System.Drawing.Size(65, 24);
			this.checkBoxLogData1.Name = "checkBoxLogData1";
			this.checkBoxLogData1.Size = new System.Drawing.Size(65, 24);
			this.checkBoxLogData1.TabIndex = 505;
			this.checkBoxLogData1.Text = "Log>Disk";
			this.checkBoxLogData1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.checkBoxLogData1.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.checkBoxLogData1.UseCompatibleTextRendering = true;
			this.checkBoxLogData1.UseVisualStyleBackColor = false;
			this.checkBoxLogData1.CheckedChanged += new System.EventHandler(checkBoxLogData1_CheckedChanged);
			this.checkBoxShowEvents.Appearance = System.Windows.Forms.Appearance.Button;
			this.checkBoxShowEvents.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.checkBoxShowEvents.Checked = true;
			this.checkBoxShowEvents.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxShowEvents.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.checkBoxShowEvents.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
			this.checkBoxShowEvents.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBoxShowEvents.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.checkBoxShowEvents.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxShowEvents.Location = new System.Drawing.Point(74, 73);
			this.checkBoxShowEvents.MaximumSize = new System.Drawing.Size(65, 24);
			this.checkBoxShowEvents.MinimumSize = new System.Drawing.Size(65, 24);
			this.checkBoxShowEvents.Name = "checkBoxShowEvents";
			this.checkBoxShowEvents.Size = new System.Drawing.Size(65, 24);
			this.checkBoxShowEvents.TabIndex = 511;
			this.checkBoxShowEvents.Text = "Show";
			this.checkBoxShowEvents.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.checkBoxShowEvents.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.checkBoxShowEvents.UseCompatibleTextRendering = true;
			this.checkBoxShowEvents.UseVisualStyleBackColor = false;
			this.checkBoxShowEvents.CheckedChanged += new System.EventHandler(checkBoxShowEvents_CheckedChanged);
			this.checkBoxShowErrors.Appearance = System.Windows.Forms.Appearance.Button;
			this.checkBoxShowErrors.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.checkBoxShowErrors.Checked = true;
			this.checkBoxShowErrors.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxShowErrors.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.checkBoxShowErrors.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
			this.checkBoxShowErrors.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBoxShowErrors.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.checkBoxShowErrors.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxShowErrors.Location = new System.Drawing.Point(3, 73);
			this.checkBoxShowErrors.MaximumSize = new System.Drawing.Size(65, 24);
			this.checkBoxShowErrors.MinimumSize = new System.Drawing.Size(65, 24);
			this.checkBoxShowErrors.Name = "checkBoxShowErrors";
			this.checkBoxShowErrors.Size = new System.Drawing.Size(65, 24);
			this.checkBoxShowErrors.TabIndex = 512;
			this.checkBoxShowErrors.Text = "Show";
			this.checkBoxShowErrors.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.checkBoxShowErrors.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.checkBoxShowErrors.UseCompatibleTextRendering = true;
			this.checkBoxShowErrors.UseVisualStyleBackColor = false;
			this.checkBoxShowErrors.CheckedChanged += new System.EventHandler(checkBoxShowErrors_CheckedChanged);
			this.label2.AutoSize = true;
			this.label2.BackColor = System.Drawing.Color.Black;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.label2.ForeColor = System.Drawing.Color.Lime;
			this.label2.Location = new System.Drawing.Point(217, 34);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(63, 13);
			this.label2.TabIndex = 514;
			this.label2.Text = "Raw Data";
			this.label3.AutoSize = true;
			this.label3.BackColor = System.Drawing.Color.Black;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.label3.ForeColor = System.Drawing.Color.Lime;
			this.label3.Location = new System.Drawing.Point(142, 34);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(71, 13);
			this.label3.TabIndex = 515;
			this.label3.Text = "Event Data";
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.Black;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.label1.ForeColor = System.Drawing.Color.Cyan;
			this.label1.Location = new System.Drawing.Point(76, 29);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 20);
			this.label1.TabIndex = 513;
			this.label1.Text = "Events";
			this.label4.AutoSize = true;
			this.label4.BackColor = System.Drawing.Color.Black;
			this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.label4.ForeColor = System.Drawing.Color.Red;
			this.label4.Location = new System.Drawing.Point(-6, 29);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(68, 20);
			this.label4.TabIndex = 516;
			this.label4.Text = "  Errors";
			this.toolTip1.AutoPopDelay = 10000;
			this.toolTip1.InitialDelay = 500;
			this.toolTip1.ReshowDelay = 100;
			this.imgList.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imgList.ImageStream");
			this.imgList.TransparentColor = System.Drawing.Color.Transparent;
			this.imgList.Images.SetKeyName(0, "open_24x24.png");
			this.imgList.Images.SetKeyName(1, "save_24x24.png");
			this.imgList.Images.SetKeyName(2, "left_24x24.png");
			this.imgList.Images.SetKeyName(3, "mid_24x24.png");
			this.imgList.Images.SetKeyName(4, "right_24x24.png");
			this.imgList.Images.SetKeyName(5, "leftright_24x24.png");
			this.imgList.Images.SetKeyName(6, "bold_24x24.png");
			this.imgList.Images.SetKeyName(7, "italic_24x24.png");
			this.imgList.Images.SetKeyName(8, "underline_24x24.png");
			this.imgList.Images.SetKeyName(9, "strikout_24x24.png");
			this.imgList.Images.SetKeyName(10, "f_24x24.png");
			this.imgList.Images.SetKeyName(11, "colorbucket_24x24.png");
			this.imgList.Images.SetKeyName(12, "xydown_24x24.png");
			this.imgList.Images.SetKeyName(13, "xyup_24x24.png");
			this.imgList.Images.SetKeyName(14, "abc_24x24.png");
			this.imgList.Images.SetKeyName(15, "vt_24x24.png");
			this.imgList.Images.SetKeyName(16, "ox_24x24.png");
			this.imgList.Images.SetKeyName(17, "sx_24x24.png");
			this.imgList.Images.SetKeyName(18, "tl_24x24.png");
			this.sfd1.DefaultExt = "htm";
			this.sfd1.Filter = "Html Files|*.htm;*.html|Rich Text Files|*.rtf|Plain Text File|*.txt|All Files|*.*";
			this.sfd1.Title = "Save As";
			this.ofd1.DefaultExt = "htm";
			this.ofd1.Filter = "Html Files|*.htm;*.html|Rich Text Files|*.rtf|Plain Text File|*.txt|All Files|*.*";
			this.ofd1.Title = "Open File";
			this.tb1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.tb1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tb1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[25] { this.tbbSeparator0, this.tbbOpen, this.tbbSave, this.tbbSeparator1, this.tbbLeft, this.tbbRight, this.tbbCenter, this.tbbParse, this.tbbSeparator3, this.tbbBold, this.tbbItalic, this.tbbUnderline, this.tbbSeparator4, this.tbbStrikeout, this.tbbSeparator5, this.tbbSuperScript, this.tbbSubScript, this.tbbSeparator6, this.tbbFont, this.tbbColor, this.TbDisplayInAscii, this.TsbDisplayTelnetcmds, this.TbDisplayBinarydata, this.TbDisplaySexify, this.TbDisplayInVT100Format });
			this.tb1.ButtonSize = new System.Drawing.Size(16, 16);
			this.tb1.Divider = false;
			this.tb1.DropDownArrows = true;
			this.tb1.ImageList = this.imgList;
			this.tb1.Location = new System.Drawing.Point(0, 0);
			this.tb1.Name = "tb1";
			this.tb1.ShowToolTips = true;
			this.tb1.Size = new System.Drawing.Size(800, 35);
			this.tb1.TabIndex = 518;
			this.tb1.Wrappable = false;
			this.tb1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(tb1_ButtonClick);
			this.tbbSeparator0.Name = "tbbSeparator0";
			this.tbbSeparator0.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.tbbOpen.ImageIndex = 0;
			this.tbbOpen.Name = "tbbOpen";
			this.tbbOpen.ToolTipText = "Open";
			this.tbbSave.ImageIndex = 1;
			this.tbbSave.Name = "tbbSave";
			this.tbbSave.ToolTipText = "Save";
			this.tbbSeparator1.Name = "tbbSeparator1";
			this.tbbSeparator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.tbbLeft.ImageIndex = 2;
			this.tbbLeft.Name = "tbbLeft";
			this.tbbLeft.ToolTipText = "Left";
			this.tbbRight.ImageIndex = 4;
			this.tbbRight.Name = "tbbRight";
			this.tbbRight.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbbRight.ToolTipText = "Right";
			this.tbbCenter.ImageIndex = 3;
			this.tbbCenter.Name = "tbbCenter";
			this.tbbCenter.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbbCenter.ToolTipText = "Center";
			this.tbbParse.ImageIndex = 5;
			this.tbbParse.Name = "tbbParse";
			this.tbbParse.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbbParse.ToolTipText = "Parse";
			this.tbbSeparator3.Name = "tbbSeparator3";
			this.tbbSeparator3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.tbbBold.ImageIndex = 6;
			this.tbbBold.Name = "tbbBold";
			this.tbbBold.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbbBold.ToolTipText = "Bold";
			this.tbbItalic.ImageIndex = 7;
			this.tbbItalic.Name = "tbbItalic";
			this.tbbItalic.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbbItalic.ToolTipText = "Italic";
			this.tbbUnderline.ImageIndex = 8;
			this.tbbUnderline.Name = "tbbUnderline";
			this.tbbUnderline.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbbUnderline.ToolTipText = "Underline";
			this.tbbSeparator4.Name = "tbbSeparator4";
			this.tbbSeparator4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.tbbStrikeout.ImageIndex = 9;
			this.tbbStrikeout.Name = "tbbStrikeout";
			this.tbbStrikeout.ToolTipText = "Strikeout";
			this.tbbSeparator5.Name = "tbbSeparator5";
			this.tbbSeparator5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.tbbSuperScript.ImageIndex = 12;
			this.tbbSuperScript.Name = "tbbSuperScript";
			this.tbbSuperScript.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbbSuperScript.ToolTipText = "Super";
			this.tbbSubScript.ImageIndex = 13;
			this.tbbSubScript.Name = "tbbSubScript";
			this.tbbSubScript.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbbSubScript.ToolTipText = "Sub";
			this.tbbSeparator6.Name = "tbbSeparator6";
			this.tbbSeparator6.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.tbbFont.ImageIndex = 10;
			this.tbbFont.Name = "tbbFont";
			this.tbbFont.ToolTipText = "Font";
			this.tbbColor.ImageIndex = 11;
			this.tbbColor.Name = "tbbColor";
			this.tbbColor.ToolTipText = "Color";
			this.TbDisplayInAscii.ImageIndex = 14;
			this.TbDisplayInAscii.Name = "TbDisplayInAscii";
			this.TbDisplayInAscii.ToolTipText = "Display in Ascii";
			this.TsbDisplayTelnetcmds.ImageIndex = 16;
			this.TsbDisplayTelnetcmds.Name = "TsbDisplayTelnetcmds";
			this.TsbDisplayTelnetcmds.ToolTipText = "Display Telnet Escape Strings";
			this.TbDisplayBinarydata.ImageIndex = 17;
			this.TbDisplayBinarydata.Name = "TbDisplayBinarydata";
			this.TbDisplayBinarydata.ToolTipText = "Display Binary Data";
			this.TbDisplaySexify.ImageIndex = 18;
			this.TbDisplaySexify.Name = "TbDisplaySexify";
			this.TbDisplaySexify.ToolTipText = "Display in Sexify format";
			this.TbDisplayInVT100Format.ImageIndex = 19;
			this.TbDisplayInVT100Format.Name = "TbDisplayInVT100Format";
			this.TbDisplayInVT100Format.ToolTipText = "Display Vt100 Format";
			this.Rtb.BackColor = System.Drawing.Color.Black;
			this.Rtb.ContextMenuStrip = this.contextMenuStrip1;
			this.Rtb.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Rtb.Font = new System.Drawing.Font("Courier New", 14.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			this.Rtb.ForeColor = System.Drawing.Color.Cyan;
			this.Rtb.Location = new System.Drawing.Point(0, 35);
			this.Rtb.Name = "Rtb";
			this.Rtb.Size = new System.Drawing.Size(800, 452);
			this.Rtb.TabIndex = 517;
			this.Rtb.Text = "";
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			base.Controls.Add(this.panelSettings);
			base.Controls.Add(this.Rtb);
			base.Controls.Add(this.tb1);
			base.MaximumSize = new System.Drawing.Size(800, 600);
			base.MinimumSize = new System.Drawing.Size(100, 100);
			base.Name = "LogMasterRichTextBox";
			base.Size = new System.Drawing.Size(800, 487);
			this.contextMenuStrip1.ResumeLayout(false);
			this.panelSettings.ResumeLayout(false);
			this.panelSettings.PerformLayout();
			((System.ComponentModel.ISupportInitialize)this.NudMaxLinesToDisplay).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
