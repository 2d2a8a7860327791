using System;
using SurferBuddy.Interfaces;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using OpenTK;
using System.Reflection;
using System.Threading;
using System.Globalization;
using OpenTK.Graphics.OpenGL;

namespace SurferBuddy.PreviewControls
{
    #region Renderer Settings Class
    public class RenderSettings
    {
        public bool BorderView;
        public int EdgeLevel = 1;

        /// <summary>
        /// Initializes new instance with default settings.
        /// </summary>
        public RenderSettings()
        {
            BorderView = false;
            EdgeLevel = 1;
        }
    }
    #endregion
    #region Glu Library
    public static class Glu
    {
        /// <summary>
        /// Reads the modelview, projection and viewport from the current GL state, so a GL context
        /// must be current on the calling thread. Returns 1 and fills obj on success, 0 when no
        /// point can be found.
        /// </summary>
        public static int UnProject(Vector3 win, ref Vector3 obj)
        {
            Matrix4 modelMatrix;
            GL.GetFloat(GetPName.ModelviewMatrix, out modelMatrix);

            Matrix4 projMatrix;
            GL.GetFloat(GetPName.ProjectionMatrix, out projMatrix);

            int[] viewport = new int[4];
            GL.GetInteger(GetPName.Viewport, viewport);

            return UnProject(win, modelMatrix, projMatrix, viewport, ref obj);
        }

        public static int UnProject(Vector3 win, Matrix4 modelMatrix, Matrix4 projMatrix, int[] viewport, ref Vector3 obj)
        {
            return gluUnProject(win.X, win.Y, win.Z, modelMatrix, projMatrix, viewport, ref obj.X, ref obj.Y, ref obj.Z);
        }

        //This function calculates the inverse matrix of modelMatrix * projMatrix, transforming the feed-in window coordinates into the object space. 
        //It then finds the two z (one on the near plane and one on the far plane) values intersect with this line. 
        //The calculation then finds the percentage of the window z value falls between the near and far plane and applies this to the object space.
        private static int gluUnProject(float winx, float winy, float winz, Matrix4 modelMatrix, Matrix4 projMatrix, int[] viewport, ref float objx, ref float objy, ref float objz)
        {
            // The inverse of the combined matrix takes normalized device coordinates back to
            // object space in one transform.
            Matrix4 finalMatrix = Matrix4.Mult(modelMatrix, projMatrix);
            finalMatrix.Invert();

            Vector4 @in;
            @in.X = winx;
            // Window Y is counted from the top, while GL counts from the bottom, so Y is flipped
            // against the viewport height. With viewport (0,0,800,600), winy 100 becomes 500.
            @in.Y = viewport[3] - winy;
            @in.Z = winz;
            @in.W = 1.0f;

            // Map x, y and z to range 0-1
            @in.X = (@in.X - viewport[0]) / viewport[2];
            // Continuing that example, (500 - 0) / 600 = 0.833, which then maps to 0.667 below.
            @in.Y = (@in.Y - viewport[1]) / viewport[3];

            // Map to range -1 to 1
            @in.X = @in.X * 2 - 1;
            @in.Y = @in.Y * 2 - 1;
            // winz is a depth value from 0 to 1: 0 lands on the near plane (-1) and 1 on the far
            // plane (+1).
            @in.Z = @in.Z * 2 - 1;

            //VECTOR IS CALCULATED HERE
            Vector4 @out = Vector4.Transform(@in, finalMatrix);

            //couldn't find intersetion point sine there was none
            if (@out.W == 0.0)
            {
                // obj is left untouched when W is zero.
                return 0;
            }

            // The perspective divide turns the homogeneous result into a 3D point.
            @out.X /= @out.W;
            @out.Y /= @out.W;
            @out.Z /= @out.W;

            objx = @out.X;
            objy = @out.Y;
            objz = @out.Z;

            return 1;
        }
    }
    #endregion

    #region HTML Preview
    public class HtmlPreview : WebBrowser,IPreview
    {
        #region IPreview Members

        public void Preview(string path)
        {
            // Uri needs an absolute path or URL here; a relative path throws UriFormatException.
            this.Url = new Uri(path);
        }
        #endregion
    }
    #endregion 

    #region Image Preview
    public class ImagePreview : PictureBox, IPreview
    {
        public ImagePreview()
        {
            // Zoom scales the picture to fit while keeping its aspect ratio.
            this.SizeMode = PictureBoxSizeMode.Zoom;
        }
        #region IPreview Members

        public void Preview(string path)
        {
            // Image.FromFile keeps the file open for as long as the Image object lives, so the
            // picture shown before goes once the new one is in.
            Image previous = this.Image;
            this.Image = Image.FromFile(path);
            previous?.Dispose();
        }
        #endregion
    }
    #endregion

    #region CNC Preview

    /// <summary>
    /// Shows G-code from the first line that starts with N and colours each word by its address
    /// letter.
    /// </summary>
    public class CNCPreview : RichTextBox, IPreview
    {
        int numberOfLines = 0;
        public CNCPreview()
        {
            this.Multiline = true;
            this.ReadOnly = true;
            this.BackColor = Color.Black;
            this.ForeColor = Color.Cyan;
            this.Font = new Font("Courier New", 16, FontStyle.Bold);
        }
        
        #region IPreview Members
        public void Preview(string path)
        {
            this.Multiline = true;
            this.ReadOnly = true;
            this.BackColor = Color.Black;
            this.ForeColor = System.Drawing.Color.Cyan;
            this.Font = new Font("Courier New", 16, FontStyle.Bold);

            string returnText = File.ReadAllText(path);
            // Only an N directly after a newline is found, so an N in the very first character of
            // the file does not count.
            int indexOfFirstGcode = returnText.IndexOf("\nN", 0);

            if (indexOfFirstGcode < 0)
            {
                this.Text = "No Valid G-CODE FOUND";
                return;
            }
            // Everything before the first N line is dropped. The kept text still starts with that
            // '\n'.
            returnText = returnText.Substring(indexOfFirstGcode, returnText.Length - indexOfFirstGcode);
            this.Text = returnText;
            // Line numbers are coloured first. The second pass has no N branch, so their red
            // stays.
            colorizeLineNumbers();
            colorizeXYZParamters();
        }

        public void colorizeLineNumbers()
        {
            if (this.Text.Length < 1)
            {
                return;
            }

            string textBuffer = this.Text;
            int buffLen = textBuffer.Length;
            if (buffLen < 1)
            {
                return;
            }
            numberOfLines = 0; //reset count     

            // Each pass of the loop handles one line. The while at the bottom stops on '\n', and
            // the loop's i++ lands on the next line's first character, so only an N at the start
            // of a line is coloured.
            for (int i = 0; i < buffLen; i++)     //find the start of a line
            {
                SelectionStart = i;

                if (textBuffer[i] == 'N')            //found indicator
                {
                    SelectionStart = i;
                    i = i + 1;

                    // Takes up to 8 characters after N that are digits, ':' (codes 48 to 58),
                    // spaces or dots. For "N0010 G01" the red run is "N0010 ", 6 characters long.
                    for (int limit = 0; limit < 8; limit++)        //if not max num of chars check numeric
                    {
                        if (i >= buffLen)
                            break;

                        if ((textBuffer[i] > 47 && textBuffer[i] < 59) || (textBuffer[i] == ' ') || (textBuffer[i] == '.'))
                            i = i + 1;
                        else
                            break;
                    }

                    SelectionLength = i - SelectionStart;
                    SelectionColor = Color.Red;  //set line colors
                }//end if "n" found

                //skip to the end of the line
                while (i < buffLen && textBuffer[i] != '\n')
                    i++;
            } //end for
        }//end colorizeLineNumbers

        public void colorizeXYZParamters()
        {
            int i = 0, limit = 0, textBufferLength = this.Text.Length;
            string textBuffer = this.Text;
            int buffLen = textBuffer.Length;
            if (buffLen < 1)
            {
                return;
            }
            numberOfLines = 0; //reset count     

            //to start colorize
            i = 0;
            // Every branch leaves i past what it coloured, so continue moves on without a further
            // step. Only uppercase letters are matched.
            while (i < buffLen)
            {
                // Each SelectionStart / SelectionLength / SelectionColor trio recolours exactly
                // that range of the box.
                SelectionStart = i;

                // colorize comments in parentheses
                if (textBuffer[i] == ')' || textBuffer[i] == '(')
                {
                    i = i + 1;
                    while (textBuffer[i] != '\n')
                    {
                        i++;
                        if (i > (textBuffer.Length - 1))
                            break;
                    }

                    SelectionLength = i - SelectionStart;
                    SelectionColor = Color.Cyan;//set line colors
                    continue;
                }

                // colorize X Y Z Paramter
                if (textBuffer[i] == 'X' || textBuffer[i] == 'Y' || textBuffer[i] == 'Z' || textBuffer[i] == 'I' || textBuffer[i] == 'J')
                {
                    //color id in lime
                    SelectionStart = i;
                    // The address letter gets its own colour, separate from its value.
                    SelectionLength = 1;
                    SelectionColor = Color.Lime;
                    i = i + 1;

                    if (i == textBufferLength)
                        return;

                    //now paramter and color
                    SelectionStart = i;
                    // The loop always runs 8 times but only advances on a matching character. So
                    // the value is the longest run of up to 8 digits, ':', spaces, dots or minus
                    // signs. For "X-12.5 Y" the fuchsia run is "-12.5 ".
                    for (limit = 0; limit < 8; limit++)        //if not max num of chars check numeric
                    {
                        if ((textBuffer[i] > 47 && textBuffer[i] < 59) || (textBuffer[i] == ' ') || (textBuffer[i] == '.') || (textBuffer[i] == '-'))
                            i = i + 1;

                        // Reaching the end of the text ends all colouring at once.
                        if (i == textBufferLength)
                            return;
                    }

                    SelectionLength = i - SelectionStart;

                    SelectionColor = Color.Fuchsia;
                    continue;
                }

                // colorize G codes
                if (textBuffer[i] == 'G')
                {
                    //paint G
                    SelectionStart = i;
                    i = i + 1;

                    if (i == textBufferLength)
                        return;

                    // G takes up to 5 value characters and, unlike X, no minus sign. The letter G
                    // is included in the pink run.
                    for (limit = 0; limit < 5; limit++)        //if not max num of chars check numeric
                    {
                        if ((textBuffer[i] > 47 && textBuffer[i] < 59) || (textBuffer[i] == ' ') || (textBuffer[i] == '.'))
                            i = i + 1;

                        if (i == textBufferLength)
                            return;
                    }

                    SelectionLength = i - SelectionStart;
                    SelectionColor = Color.HotPink;
                    continue;
                }

                // colorize M, S and T with space
                if (textBuffer[i] == 'M' || textBuffer[i] == 'S' || textBuffer[i] == 'T')
                {
                    SelectionStart = i;
                    i = i + 1;

                    if (i == textBufferLength)
                        return;

                    // M, S and T use the same 5-character value rule as G.
                    for (limit = 0; limit < 5; limit++)        //if not max num of chars check numeric
                    {
                        if ((textBuffer[i] > 47 && textBuffer[i] < 59) || (textBuffer[i] == ' ') || (textBuffer[i] == '.'))
                            i = i + 1;

                        if (i == textBufferLength)
                            return;
                    }

                    SelectionLength = i - SelectionStart;
                    SelectionColor = Color.Turquoise;
                    continue;
                }

                if (textBuffer[i] == 'F')
                {
                    SelectionStart = i;
                    i = i + 1;

                    if (i == textBufferLength)
                        return;

                    // F uses the same 5-character rule, and the feed rate shares lime with the
                    // X/Y/Z/I/J letters.
                    for (limit = 0; limit < 5; limit++)        //if not max num of chars check numeric
                    {
                        if ((textBuffer[i] > 47 && textBuffer[i] < 59) || (textBuffer[i] == ' ') || (textBuffer[i] == '.'))
                            i = i + 1;

                        if (i == textBufferLength)
                            return;
                    }

                    SelectionLength = i - SelectionStart;
                    SelectionColor = Color.Lime;
                    continue;
                }


                //none of the above, move on to the next character
                i++;
            }
        }//end colorizeXYZParamters
        

        public int getNumberOfLines()
        {
            return getNumberOfLines(this);
        }

        /// <summary>
        /// Counts '\n' characters, so text without a trailing newline counts one line fewer than it
        /// shows ("a\nb" gives 1). Also overwrites numberOfLines.
        /// </summary>
        public int getNumberOfLines(RichTextBox WorkBox)
        {
            string textBuffer = WorkBox.Text;
            int buffLen = textBuffer.Length;
            if (buffLen < 1)
            {
                return 0;
            }

            numberOfLines = 0; //reset count     


            for (int i = 0; i < buffLen; i++)     //find the start of a line
            {
                if (textBuffer[i] == '\n')            //found indicator
                {
                    numberOfLines++;
                }//end if "n" found
            } //end for

            return numberOfLines;
        }//end getNumberOfLines
        #endregion
    }
    #endregion

    #region Text Preview


    public class TextPreview : RichTextBox,IPreview
    {
        public TextPreview()
        {
            this.Multiline = true;
            this.ReadOnly = true;
            this.BackColor = Color.Black;
            this.ForeColor = Color.Cyan;
            this.Font = new Font("Courier New", 16, FontStyle.Bold);
        }
        #region IPreview Members

        public void Preview(string path)
        {
            string returnText = File.ReadAllText(path);
            this.Text = returnText;
        }
        #endregion
    }
    #endregion

}
