#nullable disable

using System;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using System.Drawing;

namespace Vt100Emulator
{
	public partial class Vt100Emulator : UserControl
	{
		/// <summary>
		/// Sample sequences fed to the terminal by the toolbar button handlers below.
		/// </summary>
		private string teststring = "\u001B[0m\u001B[1;1H86635\u001B[1;59H\u001B[0;0;0;0mSYS  2/12/10 15:11:52\u001B[7;43H\u001B[0;0;0;4m1941\u001B[7;52H\u001B[0;0;0;0mFD30 HFRCA\u001B[6;43H\u001B[0;0;0;4m";
		private string Yellowstring = "\u001B[2;1H\u001B[0;0;33;4mI am supposed to be a yellow message on line 2";
		private string Redstring = "\u001B[3;1H\u001B[0;0;31;4mI am supposed to be a Red message on line 3 \u001B[7m This should be in reverse";
		private static string[] FUNCTIONKEY_MAP = new string[]{"11", "12", "13", "14", "15", "17", "18", "19", "20", "21", "23", "24", "25", "26", "28", "29", "31", "32", "33", "34", "23", "24"};
		
		int insertIndex;
		
		/// <summary>
		/// Each screen line is 80 spaces plus a newline (see ClearTerminalScreen), so a row spans
		/// 81 characters of text. Cursor moves use this to turn a row and column into a text
		/// offset.
		/// </summary>
		int NumberOfCharactersPerLine = 81;
		
		FontStyle CurrentFontStyle;
		 
		
		Font CurrentFont;
		
		float CurrentFontSize;
		
		bool ReverseVideo;
		 
		
		public string cursorLinePosition = "";
		public string cursorRowPosition = "";
		public Color CurrentForeColor = Color.Cyan;
		public Color CurrentBackColor = Color.Black;
		
		
		/// <summary>
		/// The blank screen must exist before any input, because pasteText overwrites existing
		/// characters instead of inserting.
		/// </summary>
		public Vt100Emulator()
		{
			this.InitializeComponent();
			this.CurrentFont = this.richTextBox1.Font;
			this.CurrentFontSize = this.richTextBox1.Font.Size;
			this.ClearTerminalScreen();
		}
		
		
		/// <summary>
		/// Clears the terminal screen and moves the console cursor to [0, 0].
		/// </summary>
		public void ClearTerminalScreen()
		{
			// Writes 25 lines of 80 spaces. The fixed layout is what lets a row and column map
			// straight to a character offset.
			sbyte lineCount = 0;
			this.richTextBox1.Clear();
			do
			{
				this.richTextBox1.AppendText("                                                                                \n");
				lineCount++;
			}
			while (!(lineCount >= 25));
		}
		
		public void processInputString(string InputString)
		{
			string parameters = "";
			string textToPaste = "";
			char code;
			int i = 0;
			// A leading ESC yields an empty first piece, which is skipped.
			foreach (string s in InputString.Split('\u001B'))
			{
				if (s.Length > 0)
				{
					if (s[0] == '[')
					{
						i = 1;
						while (i < s.Length)
						{
							// Parameter characters (digits, ';', '?') are all below 64, so the
							// first character above 64 is the command letter.
							if (s[i] > 64)
							{
								//found end of the command
								code = s[i];
								// Holds the text between '[' and the command letter. For "[2;1H"
								// it is "2;1".
								parameters = s.Substring(1, i - 1);
								this.ProcessCommandString(code, parameters);
								// Text after the command letter is drawn at the cursor set by that
								// command. For "[2;1HHi", "Hi" lands at row 2, column 1.
								if (s.Length > i)
								{
									//there is still characters to paste
									textToPaste = s.Substring(i + 1);
									this.pasteText(textToPaste);
								}
								break;
							}
							i++;
						}
					} //end if esc[
					else
					{
						//there is nothing left to process so paste the rest of the string in s
						pasteText(s);
					}
				}
			}
		}
		
		public void pasteText(string S)
		{
			// Text is dropped when the cursor lies past the end of the screen text.
			if (insertIndex > richTextBox1.Text.Length)
			{
				return;
			}
			// Formatting is applied in the hidden box and moved across through the system
			// clipboard, so whatever the user had on the clipboard is replaced.
			Clipboard.Clear();
			Clipboard.SetDataObject(S);
			richTextBoxDummy.Clear();
			richTextBoxDummy.Font = ChangeFont(CurrentFont,
				CurrentFontSize,
				CurrentFontStyle);

			richTextBoxDummy.Paste();
			richTextBoxDummy.SelectAll();
			// Reverse video swaps the current fore and back colours for this text only; the stored
			// colours stay as they are.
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
			RichTextBox rtb = richTextBox1;
			// This overwrites S.Length characters rather than inserting, which keeps later rows at
			// their 81-character offsets. Text that runs past a line end overwrites the newline.
			rtb.SelectionStart = insertIndex;
			rtb.SelectionLength = S.Length;
			rtb.Paste();
			insertIndex += S.Length;

		}
		
		/// <summary>
		/// ANSI command processor. This is the main processor for the commands that have parameters.
		/// </summary>
		/// <param name="Command">The ANSI command character.</param>
		/// <param name="parameters">Parameters specified in the escape sequence.</param>
		/// <returns>True only when a DEC restore request was handled; otherwise false.</returns>
		public bool ProcessCommandString(char Command, string parameters)
		{
			switch (Command)
			{
				case 'c': // device attributes
					this.ProcessDeviceAttributes(parameters);
					break;

				case 'm': // set graphics mode
					this.ProcessSGR(parameters);
					break;

				case 'h': // set mode
					return false;

				case 'l': //set mode
					return false;

				case 'r': // set scrolling region
					// A '?' prefix sends the request to the DEC restore handler, the only path
					// that returns true.
					if (parameters.Length > 0 && parameters[0] == '?')
					{
						return this.ProcessRestoreDECSET(parameters, Command);
					}
					this.ProcessSetScrollingRegion(parameters);
					
					break;

				case 's': // save DECSET
					return false;

				case 'n': // device status report
					this.ProcessDeviceStatusReport(parameters);
					break;

				// Relative moves go through the absolute-position handler. It needs two
				// parameters, so "[3A" is ignored.
				case 'A':
				case 'B':
				case 'C':
				case 'D':
				case 'E':
				case 'F':
					this.ProcessCursorMove(parameters);
					
					break;

				case 'H': // cursor position
					this.ProcessCursorMove(parameters);
					break;

				case 'f': // horizontal and vertical position
					this.ProcessCursorMove(parameters);
					break;

				case 'J': // erase in display
					this.ProcessEraseInDisplay(parameters);
					break;

				case 'K': // erase in line
					this.ProcessEraseInLine(parameters);
					break;

				case 'L': // insert lines
					this.ProcessInsertLines(parameters);
					break;

				case 'M': // delete lines
					this.ProcessDeleteLines(parameters);
					break;

				default:
					return false;
			}
			return false;
		}

		/// <summary>
		/// Each call builds a new Font. A null font is passed back unchanged.
		/// </summary>
		public static Font ChangeFont(Font font, float fontSize, FontStyle Style)
		{
			if (font != null)
				font = new Font(font.Name, 
					fontSize, 
					Style, 
					font.Unit, 
					font.GdiCharSet, 
					font.GdiVerticalFont);
			return font;
		}

			
		/// <summary>
		/// Toggles, so a second code 7 turns reverse video back off.
		/// </summary>
		void reverseTextColor()
		{
			ReverseVideo = !ReverseVideo;
		}

		void resetDisplayDefaults()
		{
			ReverseVideo = false;
			CurrentFontStyle = FontStyle.Regular;
			CurrentForeColor = Color.Cyan;
			CurrentBackColor = Color.Black;
		}
		
		/// <summary>
		/// Each ';'-separated code must parse as an integer; an empty code such as in "[m" counts
		/// as 0. Unlisted codes are ignored. Bold and underline replace each other, so
		/// "1;4" gives underline only.
		/// </summary>
		protected void ProcessSGR(string param)
		{
			foreach (string code in param.Split(';'))
			{
				switch (code.Length == 0 ? 0 : Convert.ToInt32(code))
				{
					case 0: //reset graphics to normal 
						this.resetDisplayDefaults();
		                
						break;
	
					case 1: // bold or increased intensity
						CurrentFontStyle = FontStyle.Bold;
						break;
					case 2:  // faint  or decreased intensity
						// Codes 2, 24 and 28 reset every attribute, the same as 0.
						this.resetDisplayDefaults();
						break;
					case 4:   // underline
						CurrentFontStyle = FontStyle.Underline;
						break;
					case 7: //reverse video
						this.reverseTextColor();
						break;

					case 24:
						this.resetDisplayDefaults();
						break;
					case 28:
						this.resetDisplayDefaults();
						break;
	
					case 30: //set font color black
						this.CurrentForeColor = Color.Black;
						break;
					case 31: //set font color red
						this.CurrentForeColor = Color.Red;
						break;
					case 32: //set font color green
						this.CurrentForeColor = Color.Lime;
						break;
					case 33: //set font color yellow
						this.CurrentForeColor = Color.Yellow;
						break;
					case 34: //set font color blue
						this.CurrentForeColor = Color.Blue;
						break;
					case 35: //set font color magenta
						this.CurrentForeColor = Color.Magenta;
						break;
					case 36: //set font color cyan
						this.CurrentForeColor = Color.Cyan;
						break;
					case 37: //set font color white
						this.CurrentForeColor = Color.White;
						break;

					case 40: //set background color black
						this.CurrentBackColor = Color.Black;
						break;
					case 41: //set background color red
						this.CurrentBackColor = Color.Red;
						break;
					case 42: //set background color green
						this.CurrentBackColor = Color.Lime;
						break;
					case 43: //set background color yellow
		                this.CurrentBackColor = Color.Yellow;
						break;
					case 44: //set background color blue
						this.CurrentBackColor = Color.Blue;
						break;
					case 45: //set background color magenta
						this.CurrentBackColor = Color.Magenta;
						break;
					case 46: //set background color cyan
						this.CurrentBackColor = Color.Cyan;
						break;
					case 47: //set background color white
						this.CurrentBackColor = Color.White;
						break;

					// Codes 50–56 set the font size in points for later text.
					case 50:
						CurrentFontSize = 12;
						break;
						case 51:
						CurrentFontSize = 14;
						break;
						case 52:
						CurrentFontSize = 16;
						break;
						case 53:
						CurrentFontSize = 18;
						break;
						case 54:
						CurrentFontSize = 20;
						break;
						case 55:
						CurrentFontSize = 24;
						break;
						case 56:
						CurrentFontSize = 28;
					    break;
				}
			}
		}

		// -----------------------------------
		// ANSI commands
		// -----------------------------------
		
		
		/// <summary>
		/// The terminal device is requested to send a DEC response describing its attributes.
		/// </summary>
		/// <param name="param">parameters</param>
		protected virtual void ProcessDeviceAttributes(string param)
		{
		}
		
		/// <summary>
		/// Identifies certain types of terminal reports.
		/// </summary>
		/// <param name="param">parameters</param>
		protected virtual void ProcessDeviceStatusReport(string param)
		{
		}
		
		
		/// <summary>
		/// Moves the cursor to the specified line and column position.
		/// </summary>
		/// <param name="parameters">parameters</param>
		protected void ProcessCursorMove(string parameters)
		{
			string[] pt = parameters.Split(';');
			int ln;
			int curpointer; 

			// Needs exactly "row;column". Other counts are ignored, and non-numeric parts throw
			// FormatException. An empty or 0 row or column counts as 1.
			if(pt.Length != 2) { return; }
			ln = Math.Max(1, pt[0].Length == 0 ? 1 : Convert.ToInt32(pt[0]));

			int cl = Math.Max(1, pt[1].Length == 0 ? 1 : Convert.ToInt32(pt[1]));
			// Row and column are 1-based. For "3;5", (2 * 81) + 4 = 166.
			curpointer = ((ln-1)*NumberOfCharactersPerLine)+(cl - 1);

			this.insertIndex = curpointer;
			this.cursorLinePosition = pt[0];
			this.cursorRowPosition = pt[1];
		}
		
		/// <summary>
		/// Erases the display by clearing the whole terminal screen.
		/// </summary>
		/// <param name="param">parameters</param>
		protected void ProcessEraseInDisplay(string param)
		{ 
			// The parameter is ignored; every erase clears the whole screen, and the cursor offset
			// is left unchanged.
			this.ClearTerminalScreen();
		}
		
		
		/// <summary>
		/// Erase from A to B move cursor to position A A - B
		/// </summary>
		/// <param name="param">parameters</param>
		private void ProcessEraseInLine(string param)
		{
		}
		
		
		// -----------------------------------
		// custom commands (we use; not from vt102)
		// -----------------------------------
		
		
		/// <summary>
		/// Saves the current activity.
		/// </summary>
		protected void SaveCursor()
		{

		}
		
		
		/// <summary>
		/// Restores the previous activity.
		/// </summary>
		protected void RestoreCursor()
		{
		}
		
		
		/// <summary>
		/// Moves the cursor down one line in the same column. 
		/// </summary>
		protected void Index()
		{
		}
		
		
		
		/// <summary>
		/// Moves the cursor up one line in the same column.
		/// </summary>
		protected void ReverseIndex()
		{
		}
		
		
		/// <summary>
		/// This operation sets the top and bottom margins for a viewport in a page
		/// </summary>
		/// <param name="param">parameters</param>
		protected void ProcessSetScrollingRegion(string param)
		{
		}
		
		
		/// <summary>
		/// The next line command.
		/// </summary>
		protected void ProcessNextLine()
		{
		}
		
		
		#region Settings
		
		
		// -----------------------------------
		// DEC commands
		// -----------------------------------
		
		
		private bool ProcessDECSETMulti(string param, char code)
		{
			return true;
		}
		
		public bool ProcessDECSET(string param, char code)
		{
			switch (param)
			{
				case "25": 
					return true;


				case "1": // cursor keys in application mode (vt52: cursor keys in ANSI mode)
					return true;

                default:
					return false;
			}
		}
		
		
		/// <summary>
		/// Sets a mode parameter as specified.
		/// </summary>
		/// <param name="param">parameters</param>
		public bool ProcessSetMode(string param, char code)
		{
			switch (param)
			{
				case "4":
					return true;

				case "20": 
					return true;


				default:
					return false;
			}
		}
		
		
		/// <summary>
		/// Saves the specified DEC mode values.
		/// </summary>
		/// <param name="param">parameters</param>
		public bool ProcessSaveDECSET(string param, char code)
		{
			return true;
		}
		
		
		/// <summary>
		/// Restores the specified DEC mode values.
		/// </summary>
		/// <param name="param">parameters</param>
		public bool ProcessRestoreDECSET(string param, char code)
		{
			return true;
		}

		#endregion
		
		// -----------------------------------
		// unsupported
		// -----------------------------------
		
		
		/// <summary>
		/// Not supported.
		/// </summary>
		/// <param name="param">parameters</param>
		protected void ProcessInsertLines(string param)
		{
		}
		
		
		/// <summary>
		/// Not supported. 
		/// </summary>
		/// <param name="param">parameters</param>
		protected void ProcessDeleteLines(string param)
		{
		}

		private void toolStripButton1_Click(object sender, EventArgs e)
		{
			processInputString(teststring);
		}

		private void toolStripButton2_Click(object sender, EventArgs e)
		{
			processInputString(Yellowstring);
		}

		private void toolStripButton3_Click(object sender, EventArgs e)
		{
			processInputString(Redstring);
		}

		private void toolStripButton4_Click(object sender, EventArgs e)
		{
			processInputString("\u001B[2J"); //clear screen
		}
	}
}
