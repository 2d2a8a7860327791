/*
 * A Label that paints its own text in one of three layouts chosen by TextOrientation: the whole
 * string rotated about the control's centre, characters spread evenly round a circle, or
 * characters stepped along an arc. Each property setter calls Invalidate, so OnPaint redraws from
 * the stored fields. Text is kept in a private field and is never passed to base.Text, and OnPaint
 * does not call base.OnPaint.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace CustomControl.OrientAbleTextControls
{
	public class OrientedTextLabel0 : Label
	{
		private double rotationAngle;
		private string text = "";
		private Orientation textOrientation;
		private Direction textDirection;

		public OrientedTextLabel0()
		{
			rotationAngle = 0.0;
			textOrientation = Orientation.Rotate;
			Size = new Size(105, 12);
		}

		[CategoryAttribute("Appearance"), DescriptionAttribute("Rotation Angle")]
		public double RotationAngle
		{
			get { return rotationAngle; }
			set { rotationAngle = value; Invalidate(); }
		}

		[CategoryAttribute("Appearance"), DescriptionAttribute("Kind of Text Orientation")]
		public Orientation TextOrientation 
		{
			get { return textOrientation; }
			set { textOrientation = value; Invalidate(); }
		}

		[CategoryAttribute("Appearance"), DescriptionAttribute("Direction of the Text")]
		public Direction TextDirection
		{
			get { return textDirection; }
			set { textDirection = value; Invalidate(); }
		}

		[CategoryAttribute("Appearance"), DescriptionAttribute("Display Text")]
		public override string Text
		{
			get { return text; }
			set { text = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			using StringFormat stringFormat = new StringFormat();
			stringFormat.Alignment = StringAlignment.Center;
			stringFormat.Trimming = StringTrimming.None;

			using Brush brush = new SolidBrush(ForeColor);

			//太さを取得(左へ傾ける場合は、この値を使う)
			float textWidth = g.MeasureString(text, Font).Width;
			//高さを取得(右へ傾ける場合は、この値を使う)
			float textHeight = g.MeasureString(text, Font).Height;

			//大きい図の場合への補正
			float r = 0.0F;
			// r is 90% of half the smaller client side, the radius used by Arc and Circle; Rotate
			// ignores it.
			if (ClientRectangle.Width < ClientRectangle.Height)
				r = ClientRectangle.Width * 0.9F / 2.0F;
			else
				r = ClientRectangle.Height * 0.9F / 2.0F;

			switch (textOrientation)
			{
				case Orientation.Arc:
					// Angle step in radians is twice the mean character width over the radius. For
					// example, width 60, radius 27 and 6 characters give 2*60/27/6 ≈ 0.74 rad.
					// Empty text divides by zero here, but the loops below then never run.
					float theta = 2 * textWidth / r / text.Length;
					if (textDirection == Direction.Left)
					{
						for (int i = 0; i < text.Length; i++)
						{
							// Left puts character i at (r(1−cos φ), r(1−sin φ)), with φ = i·theta
							// plus the angle in radians, so the text runs from the left edge up
							// towards the top.
							g.TranslateTransform((float)(r * (1 - Math.Cos(theta * i + rotationAngle / 180 * Math.PI))), (float)(r * (1 - Math.Sin(theta * i + rotationAngle / 180 * Math.PI))));
							// 180·theta·i/π converts the step back to degrees, so each glyph tilts
							// as far as its position has moved.
							g.RotateTransform(-90.0F + (float)rotationAngle + 180.0F * theta * i / 3.1415927F);

							g.DrawString(text[i].ToString(), Font, brush, 0, 0);
							// Transforms compose onto the current matrix, so without this reset
							// each character would be shifted and turned from the previous one.
							g.ResetTransform();
						}
					}
					else
					{
						for (int i = 0; i < text.Length; i++)
						{
							// Right flips the sine's sign, mirroring the path towards the bottom,
							// and the glyph rotation below is negated to match.
							g.TranslateTransform((float)(r * (1 - Math.Cos(theta * i + rotationAngle / 180 * Math.PI))), (float)(r * (1 + Math.Sin(theta * i + rotationAngle / 180 * Math.PI))));
							g.RotateTransform(-90.0F - (float)rotationAngle - 180.0F * theta * i / 3.1415927F);
							g.DrawString(text[i].ToString(), Font, brush, 0, 0);
							g.ResetTransform();
						}
					}
					break;
				case Orientation.Circle:
					if (textDirection == Direction.Left)
					{
						for (int i = 0; i < text.Length; i++)
						{
							// With 4 characters and angle 0, i = 0 sits at (0, r) and i = 1 at (r,
							// 0), the top of the circle.
							g.TranslateTransform((float)(r * (1 - Math.Cos(2 * Math.PI / text.Length * i + rotationAngle / 180 * Math.PI))), (float)(r * (1 - Math.Sin(2 * Math.PI / text.Length * i + rotationAngle / 180 * Math.PI))));
							// The glyph turns by the same step as its position: 51.43° each for 7
							// characters.
							g.RotateTransform(-90.0F + (float)rotationAngle + 360.0F / text.Length * i);
							g.DrawString(text[i].ToString(), Font, brush, 0, 0);
							g.ResetTransform();
						}
					}
					else
					{
						for (int i = 0; i < text.Length; i++)
						{
							g.TranslateTransform((float)(r * (1 - Math.Cos(2 * Math.PI / text.Length * i + rotationAngle / 180 * Math.PI))), (float)(r * (1 + Math.Sin(2 * Math.PI / text.Length * i + rotationAngle / 180 * Math.PI))));
							g.RotateTransform(-90.0F - (float)rotationAngle - 360.0F / text.Length * i);
							g.DrawString(text[i].ToString(), Font, brush, 0, 0);
							g.ResetTransform();
						}
					}
					break;
				case Orientation.Rotate:
					double theta1 = rotationAngle / 180 * Math.PI;
					// Moves the origin so the rotated text box is centred in the client area; at
					// angle 0 this is ((W − w)/2, (H − h)/2).
					g.TranslateTransform((ClientRectangle.Width + (float)(textHeight * Math.Sin(theta1)) - (float)(textWidth * Math.Cos(theta1))) / 2, (ClientRectangle.Height - (float)(textHeight * Math.Cos(theta1)) - (float)(textWidth * Math.Sin(theta1))) / 2);
					g.RotateTransform((float)rotationAngle);
					g.DrawString(text, Font, brush, 0, 0);
					g.ResetTransform();
					break;
			}
			return;
		}
	}
}
