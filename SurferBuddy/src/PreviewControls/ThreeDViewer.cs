/*
 * Shows a DXF, SVG, STL, G-code or PCD file above a gridded print bed in an OpenTK GL control,
 * with mouse-driven orbit, pan, zoom and object dragging. Input handlers never paint: they change
 * the camera fields and set RequestRedraw, and a UI timer turns that flag into an Invalidate. The
 * Paint handler then builds the projection, the camera and the bed transform, and draws the object
 * and the bed. Loading uses a flag in the same way: LoadFile only records the path, and a second
 * timer starts a BackgroundWorker that builds the new object off the UI thread and puts it into
 * actionObject when it is done. The bed size comes from static fields shared by every viewer.
 */
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using SurferBuddy.ActionObjects;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SurferBuddy.Controls;
using SurferBuddy.Properties;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

namespace SurferBuddy.PreviewControls;

public class ThreeDViewer : UserControl
{
	/// <summary>
	/// Set from input handlers, toolbar clicks and the loading worker; timer_Tick reads it,
	/// invalidates the GL control and clears it, so several requests between ticks give one
	/// repaint.
	/// </summary>
	public bool RequestRedraw;

	/// <summary>
	/// The point the camera looks at. The MOVE drag shifts its X and Z together with userPosition,
	/// so the view direction does not change while panning.
	/// </summary>
	public Vector3 viewCenter;

	/// <summary>
	/// Camera eye position in world space. The bed is centred on the origin by the translate in
	/// GlControl_Paint, so at the default Y of about -892 the camera sits in front of the bed,
	/// looking along +Y.
	/// </summary>
	public Vector3 userPosition;

	/// <summary>
	/// Tilt in degrees about the X axis, applied after the LookAt matrix; 0 looks straight at the
	/// front, 90 from the top and -90 from the bottom.
	/// </summary>
	public float rotX;

	private float startRotZ;

	private float startRotX;

	/// <summary>
	/// Drag amount relative to the press point: a fraction of the control size when moving, or of a
	/// third of its smaller side when rotating.
	/// </summary>
	private float speedX;

	private float speedY;

	public Vector3 startViewCenter;

	public Vector3 startUserPosition;

	/// <summary>
	/// The previous mouse position during a drag; OBJECT mode measures each step from it and SCALE
	/// mode uses it to reset yDown.
	/// </summary>
	public float lastX;

	public float lastY;

	/// <summary>
	/// Mouse position at button press; MOVE and ROTATION measure the whole drag from here against
	/// the start values saved at the same moment.
	/// </summary>
	public float xDown;

	public float yDown;

	public ActionObject actionObject;

	/// <summary>
	/// Set by LoadFile and cleared by timerRequest_Tick only when the worker is idle, so a request
	/// made during a load waits and is run next.
	/// </summary>
	public bool RequestLoadFile;

	private IContainer components;

	private GLControl glControl;

	private System.Windows.Forms.Timer timer;

	private ToolStrip toolStrip;

	private ToolStripButton toolStripButtonRotation;

	private ToolStripButton toolStripButtonMove;

	private ToolStripSeparator toolStripSeparator1;

	private ToolStripDropDownButton toolStripDropDownButton1;

	private ToolStripMenuItem toolStripMenuItemOrtho;

	private ToolStripMenuItem toolStripMenuItemTop;

	private ToolStripMenuItem toolStripMenuItemFront;

	private ToolStripMenuItem toolStripMenuItemBack;

	private ToolStripMenuItem toolStripMenuItemSide;

	private ToolStripMenuItem toolStripMenuItemBottom;

	private ToolStripButton toolStripButtonBorder;

	private ToolStripButton toolStripButtonCenter;

	/// <summary>
	/// Bed size in world units along Y (depth), X (width) and Z (height). These are static, so a
	/// change affects every viewer, the camera distance, the clip planes and the grid.
	/// </summary>
	public static float PrintAreaDepth = 320f;

	public static float PrintAreaWidth = 400f;

	public static float PrintAreaHeight = 220f;

	private BackgroundWorker backgroundWorker;

	/// <summary>
	/// Only stores the path. Unlike LoadFile, it does not queue a load.
	/// </summary>
	public string SOURCEFILEPATH
	{
		get
		{
			return SourceFilePath;
		}
		set
		{
			SourceFilePath = value;
		}
	}

	public string SourceFilePath = "";

	public string SourcePartNumber = "";

	/// <summary>
	/// Multiplies the 30 degree vertical field of view in SetupViewport, so values below 1 zoom in.
	/// The wheel clamps it to 0.0025..2.9 and the SCALE drag to 0.01..5.9.
	/// </summary>
	public float zoom = 1f;

	/// <summary>
	/// Turn in degrees about the vertical Z axis. At 180 the front of the bed faces the default
	/// camera, and 0 shows it from behind.
	/// </summary>
	public float rotZ = 180f;

	public ACTION_MODE ActionMode = ACTION_MODE.ROTATION;

	public Color BedGridColor { get; set; } = Color.DarkGray;

	public bool SHowPrintBed { get; set; } = true;

	public float PrintBedGridSpace { get; set; } = 10f;

	public RenderSettings renderSettings = new RenderSettings();

	private System.Windows.Forms.Timer timerRequest;

	private WaitControl waitControl;

	/// <summary>
	/// Mouse and paint handlers are attached to the GL control, not to this UserControl, because
	/// the GL control fills the viewer and receives the input. Both timers start at once and poll
	/// their flags for the lifetime of the control.
	/// </summary>
	public ThreeDViewer()
	{
		InitializeComponent();
		glControl.MouseWheel += GlControl_MouseWheel;
		glControl.MouseDown += GlControl_MouseDown;
		glControl.MouseMove += GlControl_MouseMove;
		glControl.MouseUp += GlControl_MouseUp;
		glControl.Paint += GlControl_Paint;
		waitControl.Hide();
		viewCenter = new Vector3(0f, 0f, 0f);
		rotX = 20f;
		// Places the eye 1.6 times the bed's space diagonal in front of the origin. With 400 x 320
		// x 220, sqrt(310800) is about 557.5, so Y is about -892.
		userPosition = new Vector3(0f * PrintAreaWidth, -1.6f * (float)Math.Sqrt(PrintAreaDepth * PrintAreaDepth + PrintAreaWidth * PrintAreaWidth + PrintAreaHeight * PrintAreaHeight), 0f * PrintAreaHeight);
		timer.Start();
		timerRequest.Start();
	}

	protected override void Dispose(bool disposing)
	{
		// The loaded object is disposed whether or not disposing is true, and before the designer
		// components.
		actionObject?.Dispose();
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Positions of lights 1 and 2 have w = 0, so they are directional. GL transforms a light
	/// position by the modelview current at the call. Paint calls this after the LookAt matrix but
	/// before the bed rotations, so the lights stay fixed to the camera while the bed turns. Light
	/// 0 gets no position and keeps the GL default.
	/// </summary>
	public void EnableGLLighting()
	{
		GL.Light(LightName.Light0, LightParameter.Ambient, new float[4] { 0.2f, 0.2f, 0.2f, 1f });
		GL.Light(LightName.Light0, LightParameter.Diffuse, new float[4] { 0f, 0f, 0f, 1f });
		GL.Light(LightName.Light0, LightParameter.Specular, new float[4] { 0.2f, 0.25f, 0.25f, 1f });
		GL.Enable(EnableCap.Light0);
		GL.Light(LightName.Light1, LightParameter.Ambient, new float[4] { 0f, 0f, 0f, 1f });
		GL.Light(LightName.Light1, LightParameter.Diffuse, new float[4] { 0.1f, 0.1f, 0.1f, 1f });
		GL.Light(LightName.Light1, LightParameter.Specular, new float[4] { 0f, 0f, 0f, 1f });
		GL.Light(LightName.Light1, LightParameter.Position, new Vector4(-1f, -1f, 2f, 0f));
		GL.Enable(EnableCap.Light1);
		GL.Light(LightName.Light2, LightParameter.Ambient, new float[4] { 0f, 0f, 0f, 1f });
		GL.Light(LightName.Light2, LightParameter.Diffuse, new float[4] { 0.1f, 0.1f, 0.1f, 1f });
		GL.Light(LightName.Light2, LightParameter.Specular, new float[4] { 0.1f, 0.1f, 0.1f, 1f });
		GL.Light(LightName.Light2, LightParameter.Position, new Vector4(1f, 2f, 3f, 0f));
		GL.Enable(EnableCap.Light2);
		GL.Disable(EnableCap.Light3);
		GL.Disable(EnableCap.Light4);
		GL.Enable(EnableCap.Lighting);
	}

	private void GlControl_Paint(object sender, PaintEventArgs e)
	{
		// The context must be current before any GL call, because the window may own other GL
		// contexts.
		glControl.MakeCurrent();
		GL.ClearColor(Color.Black);
		GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
		GL.Enable(EnableCap.DepthTest);
		// Rebuilds the projection every frame, so resizing, zooming and camera moves all change
		// the field of view and clip planes.
		SetupViewport();
		Matrix4 lookAt = Matrix4.LookAt(userPosition.X, userPosition.Y, userPosition.Z, viewCenter.X, viewCenter.Y, viewCenter.Z, 0f, 0f, 1f);
		GL.MatrixMode(MatrixMode.Modelview);
		GL.LoadMatrix(ref lookAt);
		GL.ShadeModel(ShadingModel.Smooth);
		EnableGLLighting();
		GL.Enable(EnableCap.CullFace);
		GL.Enable(EnableCap.Blend);
		GL.LineWidth(2f);
		GL.Hint(HintTarget.LineSmoothHint, HintMode.Nicest);
		GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
		// These operations apply in reverse to the vertices. The bed is first moved so that its
		// centre (200, 160, 110) lands on the origin, then turned about Z, then tilted about X, so
		// orbiting pivots about the bed centre.
		GL.Rotate(rotX, 1f, 0f, 0f);
		GL.Rotate(rotZ, 0f, 0f, 1f);
		GL.Translate((0f - PrintAreaWidth) * 0.5f, (0f - PrintAreaDepth) * 0.5f, -0.5f * PrintAreaHeight);
		Matrix4 modelView;
		GL.GetFloat(GetPName.ModelviewMatrix, out modelView);
		GL.Material(MaterialFace.Front, MaterialParameter.Specular, new Color4(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue));
		GL.Enable(EnableCap.LineSmooth);
		if (actionObject != null)
		{
			// Drawn with depth testing and culling already on, under the same transform as the
			// bed, so object coordinates are bed coordinates with the corner at the origin.
			actionObject.Add3DVectorsToGL(renderSettings);
		}
		// Drawn after the object, with culling switched off inside, so the grid remains visible
		// from below.
		GLDrawPrintBed();
		glControl.SwapBuffers();
	}

	/// <summary>
	/// Draws in bed coordinates: X from 0 to width, Y from 0 to depth, Z from 0 to height. When
	/// SHowPrintBed is false, the Begin/End pairs stay empty and nothing is drawn.
	/// </summary>
	public void GLDrawPrintBed()
	{
		float depth = PrintAreaDepth;
		float width = PrintAreaWidth;
		float height = PrintAreaHeight;
		GL.Disable(EnableCap.CullFace);
		GL.Begin(BeginMode.Triangles);
		GL.Normal3(0f, 0f, 0.2f);
		// Each small disk is a fan of 16 triangles, 22.5 degrees each, with radius 2.5.
		double angleStep = Math.PI * 2.0 / 16.0;
		double radius = 2.5;
		// Overridden by the next colour before any vertex when the bed is shown.
		SetGLolor(Color.Cyan);
		if (SHowPrintBed)
		{
			SetGLolor(Color.Red);
			for (int i = 0; i < 16; i++)
			{
				// A red disk in the XZ plane on the back face (y = depth), 20 units in from the
				// right edge and 8 below the bed.
				GL.Vertex3(width - 20f, depth, -8f);
				GL.Vertex3(radius * Math.Sin(i * angleStep) + width - 20.0, depth, radius * Math.Cos(i * angleStep) - 8.0);
				GL.Vertex3(radius * Math.Sin((i + 1) * angleStep) + width - 20.0, depth, radius * Math.Cos((i + 1) * angleStep) - 8.0);
			}
			SetGLolor(BedGridColor);
			for (int j = 0; j < 16; j++)
			{
				// A disk in the bed plane at the origin corner.
				GL.Vertex3(0, 0, 0);
				GL.Vertex3(radius * Math.Sin(j * angleStep), radius * Math.Cos(j * angleStep), 0.0);
				GL.Vertex3(radius * Math.Sin((j + 1) * angleStep), radius * Math.Cos((j + 1) * angleStep), 0.0);
			}
		}
		GL.End();
		GL.LineWidth(1f);
		GL.Begin(BeginMode.Lines);
		if (SHowPrintBed)
		{
			// Four vertical corner edges; the two back ones start at -15 to meet the bottom line
			// drawn below.
			GL.Vertex3(0, 0, 0);
			GL.Vertex3(0f, 0f, height);
			GL.Vertex3(0f, depth, -15f);
			GL.Vertex3(0f, depth, height);
			GL.Vertex3(width, 0f, 0f);
			GL.Vertex3(width, 0f, height);
			GL.Vertex3(width, depth, -15f);
			GL.Vertex3(width, depth, height);
			// The four edges of the top rectangle at full height.
			GL.Vertex3(0f, 0f, height);
			GL.Vertex3(0f, depth, height);
			GL.Vertex3(0f, depth, height);
			GL.Vertex3(width, depth, height);
			GL.Vertex3(width, depth, height);
			GL.Vertex3(width, 0f, height);
			GL.Vertex3(width, 0f, height);
			GL.Vertex3(0f, 0f, height);
			// A line along the back, 15 units below the bed plane.
			GL.Vertex3(0f, depth, -15f);
			GL.Vertex3(width, depth, -15f);
			float gridSpaceX = PrintBedGridSpace;
			float gridSpaceY = gridSpaceX;
			float lineLimit = depth - 20f;
			// Index of the grid line nearest the middle. With 400 wide and spacing 10, that is 400
			// / 20 = 20, so the line at x = 200 is drawn in light blue.
			int centerColumn = (int)(width / (gridSpaceX + gridSpaceX));
			int centerRow = (int)(depth / (gridSpaceY + gridSpaceY));
			// lineLimit only caps the count; the break ends the loop earlier. When x reaches the
			// width, no line is drawn at that x, and the outline's edge stands in for it.
			for (int k = 0; k < lineLimit; k++)
			{
				float x = k * gridSpaceX;
				if (x >= width)
				{
					x = width;
				}
				else if (k == centerColumn)
				{
					Color centerColor = Color.FromArgb(90, 224, 255);
					SetGLolor(centerColor);
					GL.Vertex3(x, 0f, 0f);
					GL.Vertex3(x, depth, 0f);
					GL.Vertex3(x + 0.1f, 0f, 0f);
					GL.Vertex3(x + 0.1f, depth, 0f);
					GL.Vertex3(x - 0.1f, 0f, 0f);
					GL.Vertex3(x - 0.1f, depth, 0f);
					SetGLolor(BedGridColor);
				}
				else
				{
					GL.Vertex3(x, 0f, 0f);
					GL.Vertex3(x, depth, 0f);
				}
				if (x >= width)
				{
					break;
				}
			}
			// With depth 320 and spacing 10, centerRow is 16, so the yellow line is at y = 160.
			// The line at l = 32 lands exactly on y = 320 and is drawn before the break.
			for (int l = 0; l < depth; l++)
			{
				float y = l * gridSpaceY;
				if (y > depth)
				{
					y = depth;
				}
				if (l == centerRow)
				{
					SetGLolor(Color.Yellow);
					GL.Vertex3(0f, y, 0f);
					GL.Vertex3(width, y, 0f);
					GL.Vertex3(0f, y + 0.1f, 0f);
					GL.Vertex3(width, y + 0.1f, 0f);
					GL.Vertex3(0f, y - 0.1f, 0f);
					GL.Vertex3(width, y - 0.1f, 0f);
					SetGLolor(BedGridColor);
				}
				else
				{
					GL.Vertex3(0f, y, 0f);
					GL.Vertex3(width, y, 0f);
				}
				if (y >= depth)
				{
					break;
				}
			}
		}
		GL.End();
	}

	private void toolStripButtonRotation_Click(object sender, EventArgs e)
	{
		ActionMode = ACTION_MODE.ROTATION;
		toolStripButtonRotation.Checked = true;
		toolStripButtonMove.Checked = false;
	}

	private void toolStripButtonMove_Click(object sender, EventArgs e)
	{
		ActionMode = ACTION_MODE.MOVE;
		toolStripButtonRotation.Checked = false;
		toolStripButtonMove.Checked = true;
	}

	/// <summary>
	/// SCALE has no toolbar button of its own, so both buttons are unchecked while it is active.
	/// </summary>
	private void toolStripButtonScale_Click(object sender, EventArgs e)
	{
		ActionMode = ACTION_MODE.SCALE;
		toolStripButtonRotation.Checked = false;
		toolStripButtonMove.Checked = false;
	}

	/// <summary>
	/// Each preset resets the tilt, turn, zoom and camera to the constructor's distance, so a view
	/// always starts from a known framing whatever panning came before.
	/// </summary>
	private void toolStripMenuItemOrtho_Click(object sender, EventArgs e)
	{
		rotX = 20f;
		rotZ = 180f;
		zoom = 1f;
		userPosition = new Vector3(0f * PrintAreaWidth, -1.6f * (float)Math.Sqrt(PrintAreaDepth * PrintAreaDepth + PrintAreaWidth * PrintAreaWidth + PrintAreaHeight * PrintAreaHeight), 0f * PrintAreaHeight);
		viewCenter = new Vector3(0f * PrintAreaWidth, PrintAreaDepth * 0f, 0f * PrintAreaHeight);
		RequestRedraw = true;
	}

	private void toolStripMenuItemTop_Click(object sender, EventArgs e)
	{
		rotX = 90f;
		rotZ = 180f;
		zoom = 1f;
		userPosition = new Vector3(0f * PrintAreaWidth, -1.6f * (float)Math.Sqrt(PrintAreaDepth * PrintAreaDepth + PrintAreaWidth * PrintAreaWidth + PrintAreaHeight * PrintAreaHeight), 0f * PrintAreaHeight);
		viewCenter = new Vector3(0f * PrintAreaWidth, PrintAreaDepth * 0f, 0f * PrintAreaHeight);
		RequestRedraw = true;
	}

	private void toolStripMenuItemFront_Click(object sender, EventArgs e)
	{
		rotX = 0f;
		rotZ = 180f;
		zoom = 1f;
		userPosition = new Vector3(0f * PrintAreaWidth, -1.6f * (float)Math.Sqrt(PrintAreaDepth * PrintAreaDepth + PrintAreaWidth * PrintAreaWidth + PrintAreaHeight * PrintAreaHeight), 0f * PrintAreaHeight);
		viewCenter = new Vector3(0f * PrintAreaWidth, PrintAreaDepth * 0f, 0f * PrintAreaHeight);
		RequestRedraw = true;
	}

	private void toolStripMenuItemBack_Click(object sender, EventArgs e)
	{
		rotX = 0f;
		rotZ = 0f;
		zoom = 1f;
		userPosition = new Vector3(0f * PrintAreaWidth, -1.6f * (float)Math.Sqrt(PrintAreaDepth * PrintAreaDepth + PrintAreaWidth * PrintAreaWidth + PrintAreaHeight * PrintAreaHeight), 0f * PrintAreaHeight);
		viewCenter = new Vector3(0f * PrintAreaWidth, PrintAreaDepth * 0f, 0f * PrintAreaHeight);
		RequestRedraw = true;
	}

	private void toolStripMenuItemSide_Click(object sender, EventArgs e)
	{
		rotX = 0f;
		rotZ = 90f;
		zoom = 1f;
		userPosition = new Vector3(0f * PrintAreaWidth, -1.6f * (float)Math.Sqrt(PrintAreaDepth * PrintAreaDepth + PrintAreaWidth * PrintAreaWidth + PrintAreaHeight * PrintAreaHeight), 0f * PrintAreaHeight);
		viewCenter = new Vector3(0f * PrintAreaWidth, PrintAreaDepth * 0f, 0f * PrintAreaHeight);
		RequestRedraw = true;
	}

	private void toolStripMenuItemBottom_Click(object sender, EventArgs e)
	{
		rotX = -90f;
		rotZ = 180f;
		zoom = 1f;
		userPosition = new Vector3(0f * PrintAreaWidth, -1.6f * (float)Math.Sqrt(PrintAreaDepth * PrintAreaDepth + PrintAreaWidth * PrintAreaWidth + PrintAreaHeight * PrintAreaHeight), 0f * PrintAreaHeight);
		viewCenter = new Vector3(0f * PrintAreaWidth, PrintAreaDepth * 0f, 0f * PrintAreaHeight);
		RequestRedraw = true;
		rotZ = 90f;
		zoom = 1f;
		userPosition = new Vector3(0f * PrintAreaWidth, -1.6f * (float)Math.Sqrt(PrintAreaDepth * PrintAreaDepth + PrintAreaWidth * PrintAreaWidth + PrintAreaHeight * PrintAreaHeight), 0f * PrintAreaHeight);
		viewCenter = new Vector3(0f * PrintAreaWidth, PrintAreaDepth * 0f, 0f * PrintAreaHeight);
		RequestRedraw = true;
	}

	/// <summary>
	/// Keeps the button check mark in step with the render setting, which Add3DVectorsToGL receives
	/// on the next paint.
	/// </summary>
	private void toolStripButtonBorder_Click(object sender, EventArgs e)
	{
		if (renderSettings.BorderView)
		{
			toolStripButtonBorder.Checked = false;
			renderSettings.BorderView = false;
		}
		else
		{
			toolStripButtonBorder.Checked = true;
			renderSettings.BorderView = true;
		}
		RequestRedraw = true;
	}

	private void toolStripButtonCenter_Click(object sender, EventArgs e)
	{
		if (actionObject != null)
		{
			// Receives the bed width and depth so the object can be placed against the bed.
			actionObject.SetOffsetCenter(PrintAreaWidth, PrintAreaDepth);
			RequestRedraw = true;
		}
	}

	/// <summary>
	/// Colour is set through material, since lighting is on. Ambient and diffuse both take the
	/// colour, converted from 0..255 bytes to 0..1, and emission is cleared, so the shade depends
	/// on the lights.
	/// </summary>
	public void SetGLolor(Color DesiredColor)
	{
		GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Ambient, new Color4(DesiredColor.R, DesiredColor.G, DesiredColor.B, DesiredColor.A));
		GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Diffuse, new Color4(DesiredColor.R, DesiredColor.G, DesiredColor.B, DesiredColor.A));
		GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Emission, new Color4((byte)0, (byte)0, (byte)0, (byte)0));
		GL.Material(MaterialFace.Front, MaterialParameter.Specular, new float[4] { 1f, 1f, 1f, 1f });
		GL.Material(MaterialFace.Front, MaterialParameter.Shininess, new float[4] { 1f, 1f, 1f, 1f });
	}

	/// <summary>
	/// Example at the default camera: distance about 892, so zNear is max(10, 892 - 640) = 252 and
	/// zFar is 1532. The clip range follows the camera, so the bed stays inside it at any distance,
	/// and zNear never falls below 10.
	/// </summary>
	private void SetupViewport()
	{
		GL.Viewport(0, 0, glControl.Width, glControl.Height);
		GL.MatrixMode(MatrixMode.Projection);
		GL.LoadIdentity();
		float dx = viewCenter.X - userPosition.X;
		float dy = viewCenter.Y - userPosition.Y;
		float dz = viewCenter.Z - userPosition.Z;
		float distance = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
		float aspect = (float)glControl.Width / (float)glControl.Height;
		float zNear = Math.Max(10f, distance - 2f * PrintAreaDepth);
		float zFar = distance + 2f * PrintAreaDepth;
		Matrix4 projection = Matrix4.CreatePerspectiveFieldOfView((float)(zoom * 30f * Math.PI / 180.0), aspect, zNear, zFar);
		GL.LoadMatrix(ref projection);
	}

	/// <summary>
	/// Runs on a pool thread. An exception thrown here reaches RunWorkerCompleted as e.Error
	/// instead of crashing the process.
	/// </summary>
	private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
	{
		ProcessLoadFile();
	}

	/// <summary>
	/// A file that could not be read is reported here, on the UI thread; the view stays empty.
	/// </summary>
	private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		if (e.Error != null)
		{
			MessageBox.Show(e.Error.Message, "This file can't open!");
		}
	}

	/// <summary>
	/// Only queues the load and always returns true. Success or failure shows later, through the
	/// worker.
	/// </summary>
	public bool LoadFile(string szfilename)
	{
		SourceFilePath = szfilename;
		RequestLoadFile = true;
		return true;
	}

	/// <summary>
	/// Ticks on the UI thread. It starts loads only while the worker is idle, and otherwise keeps
	/// the wait indicator centred and visible for as long as the worker runs.
	/// </summary>
	private void timerRequest_Tick(object sender, EventArgs e)
	{
		if (RequestLoadFile)
		{
			if (backgroundWorker.IsBusy)
			{
				return;
			}
			RequestLoadFile = false;
			// The object shown so far is released here, on the UI thread that paints it, so the
			// view stays empty until the worker hands over the next one.
			actionObject?.Dispose();
			actionObject = null;
			backgroundWorker.RunWorkerAsync();
		}
		else if (backgroundWorker.IsBusy)
		{
			// Recentred on every tick, so it follows resizes of the viewer.
			waitControl.Location = new Point((int)((base.Width - waitControl.Width) / 2f), (int)((base.Height - waitControl.Height) / 2f));
			waitControl.Show();
		}
		else
		{
			waitControl.Hide();
		}
	}

	private void ThreeDViewer_ControlRemoved(object sender, ControlEventArgs e)
	{
	}

	/// <summary>
	/// Runs on the worker thread when started from DoWork. The extension match ignores case. The
	/// object is built apart and becomes actionObject only once its file is wholly read, so the
	/// paint never draws it half filled; a file that cannot be read, or an unknown extension (which
	/// returns false), leaves the view empty. STL files also receive the bed width and depth.
	/// </summary>
	public bool ProcessLoadFile()
	{
		// Only the last extension counts: "part.stl.bak" gives ".BAK" and loads nothing. A path
		// with no extension gives an empty string and also falls through.
		string extension = Path.GetExtension(SourceFilePath).ToUpper();
		bool result = false;
		ActionObject loaded = null;
		switch (extension)
		{
		case ".DXF":
			loaded = new DxfActionObject();
			loaded.LoadFile(SourceFilePath);
			result = true;
			break;
		case ".SVG":
			loaded = new SvgActionObject();
			loaded.LoadFile(SourceFilePath);
			result = true;
			break;
		case ".STL":
			loaded = new StlActionObject();
			loaded.LoadFile(SourceFilePath, PrintAreaWidth, PrintAreaDepth);
			result = true;
			break;
		case ".GCODE":
			loaded = new GCodeActionObject();
			loaded.LoadFile(SourceFilePath);
			result = true;
			break;
		case ".PCD":
			loaded = new PointCloudActionObject();
			loaded.LoadFile(SourceFilePath);
			result = true;
			break;
		}
		if (result)
		{
			actionObject = loaded;
			RequestRedraw = true;
		}
		return result;
	}

	private void GlControl_MouseUp(object sender, MouseEventArgs e)
	{
		// Ends the drag; the start positions stay until the next MouseDown replaces them.
		speedY = (speedX = 0f);
	}

	private void GlControl_MouseMove(object sender, MouseEventArgs e)
	{
		if (e.Button == MouseButtons.None)
		{
			return;
		}
		// Integer division before the conversion: for a 523 x 344 view this is 344 / 3 = 114.
		float rotationScale = Math.Min(glControl.Width, glControl.Height) / 3;
		// This clamped value is only used by SCALE. MOVE and ROTATION recompute speeds from the
		// press point below.
		speedX = Math.Max(-1f, Math.Min(1f, (lastX - xDown) / rotationScale));
		speedY = Math.Max(-1f, Math.Min(1f, (lastY - yDown) / rotationScale));
		ACTION_MODE mode = ActionMode;
		// Middle and right buttons override the toolbar mode, so panning and object dragging are
		// available in any mode.
		if (e.Button == MouseButtons.Middle)
		{
			mode = ACTION_MODE.MOVE;
		}
		if (e.Button == MouseButtons.Right)
		{
			mode = ACTION_MODE.OBJECT;
		}
		switch (mode)
		{
		case ACTION_MODE.MOVE:
			// A fraction of the control size. Dragging 100 px across a 500 px view gives 0.2,
			// which moves the eye and the target 160 units at zoom 1.
			speedX = (e.X - xDown) / glControl.Width;
			speedY = (e.Y - yDown) / glControl.Height;
			userPosition.X = startUserPosition.X - speedX * 800f * zoom;
			userPosition.Z = startUserPosition.Z + speedY * 800f * zoom;
			viewCenter.X = userPosition.X;
			viewCenter.Z = userPosition.Z;
			break;
		case ACTION_MODE.ROTATION:
			// Example with a scale of 100: a 50 px drag gives 0.5, so rotZ turns 25 degrees from
			// the angle at press.
			speedX = (e.X - xDown) / rotationScale;
			speedY = (e.Y - yDown) / rotationScale;
			rotZ = startRotZ + speedX * 50f;
			rotX = startRotX + speedY * 50f;
			break;
		case ACTION_MODE.SCALE:
			// The zoom step is taken from the movement since the last event, because yDown is
			// moved to lastY each time. A step of 0.1 scales zoom by 0.9.
			zoom *= 1f - speedY;
			speedY = 0f;
			if (zoom < 0.01)
			{
				zoom = 0.01f;
			}
			if (zoom > 5.9)
			{
				zoom = 5.9f;
			}
			yDown = lastY;
			break;
		case ACTION_MODE.OBJECT:
			// Both mouse positions are cast as rays onto the bed plane, and the object is shifted
			// by the XY difference, so it follows the cursor across the plane instead of moving by
			// pixels.
			if (actionObject != null && calculate_eye_info(lastX, lastY, out var eye_start, out var eye_end))
			{
				Vector3 startPoint = IntersectPlaneXY(eye_start, eye_end);
				if (calculate_eye_info(e.X, e.Y, out var eye_start2, out var eye_end2))
				{
					Vector3 endPoint = IntersectPlaneXY(eye_start2, eye_end2);
					float deltaX = endPoint.X - startPoint.X;
					float deltaY = endPoint.Y - startPoint.Y;
					actionObject.ModifyXYZOffsetsIncrementally(deltaX, deltaY, 0f);
				}
			}
			break;
		}
		RequestRedraw = true;
		// Stored after the switch so that OBJECT and SCALE see the previous position during this
		// event.
		lastX = e.X;
		lastY = e.Y;
	}

	/// <summary>
	/// Returns where the line through v1 and v2 meets Z = 0 in X and Y; Z is the midpoint of the
	/// two inputs. Example: (0,0,10) and (10,0,-10) give X = 0 + 10 x 10/20 = 5. When both Z values
	/// are equal, dz is 0 and float division gives infinity or NaN.
	/// </summary>
	public Vector3 IntersectPlaneXY(Vector3 v1, Vector3 v2)
	{
		Vector3 result = default(Vector3);
		float dz = v1.Z - v2.Z;
		float dx = v1.X - v2.X;
		result.X = v1.X - dx * (v1.Z / dz);
		float dy = v1.Y - v2.Y;
		result.Y = v1.Y - dy * (v1.Z / dz);
		result.Z = (v1.Z + v2.Z) / 2f;
		return result;
	}

	/// <summary>
	/// Reads whatever modelview, projection and viewport are current in the GL context at call time
	/// and does not rebuild them. Window depths 0 and 1 unproject to the near and far ends of the
	/// ray under the cursor.
	/// </summary>
	public bool calculate_eye_info(float mouseX, float mouseY, out Vector3 eye_start, out Vector3 eye_end)
	{
		int[] viewport = new int[4];
		Vector3 start = default(Vector3);
		Vector3 end = default(Vector3);
		GL.GetFloat(GetPName.ModelviewMatrix, out Matrix4 modelView);
		GL.GetFloat(GetPName.ProjectionMatrix, out Matrix4 projection);
		GL.GetInteger(GetPName.Viewport, viewport);
		// A singular matrix cannot be inverted for unprojecting, so the rays are zeroed and the
		// caller skips the move.
		if (modelView.Determinant == 0f || projection.Determinant == 0f)
		{
			eye_start = Vector3.Zero;
			eye_end = Vector3.Zero;
			return false;
		}
		Glu.UnProject(new Vector3(mouseX, mouseY, 0f), modelView, projection, viewport, ref start);
		Glu.UnProject(new Vector3(mouseX, mouseY, 1f), modelView, projection, viewport, ref end);
		eye_start = start;
		eye_end = end;
		return true;
	}

	private void GlControl_MouseDown(object sender, MouseEventArgs e)
	{
		// The start angles are captured only for the left button; other buttons keep the values
		// from the last left press.
		if (e.Button == MouseButtons.Left)
		{
			startRotX = rotX;
			startRotZ = rotZ;
		}
		startViewCenter = viewCenter;
		startUserPosition = userPosition;
		lastX = (xDown = e.X);
		lastY = (yDown = e.Y);
	}

	private void GlControl_MouseWheel(object sender, MouseEventArgs e)
	{
		if (e.Delta == 0)
		{
			return;
		}
		// Example: one notch of 120 scales zoom by 0.88 and narrows the view; a negative delta
		// widens it.
		zoom *= 1f - e.Delta / 1000f;
		if (zoom < 0.0025)
		{
			zoom = 0.0025f;
		}
		if (zoom > 2.9)
		{
			zoom = 2.9f;
		}
		RequestRedraw = true;
	}

	private void timer_Tick(object sender, EventArgs e)
	{
		if (RequestRedraw)
		{
			// Invalidate only queues a Paint message, which runs on the UI thread after this
			// handler returns.
			glControl.Invalidate();
			RequestRedraw = false;
		}
	}

	/// <summary>
	/// Builds the child controls and wires the toolbar, timer and worker events. Neither timer
	/// interval is set here, so both keep the WinForms default. The wait indicator is added first,
	/// which puts it on top of the GL surface.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.glControl = new OpenTK.GLControl();
		this.timer = new System.Windows.Forms.Timer(this.components);
		this.toolStrip = new System.Windows.Forms.ToolStrip();
		this.toolStripButtonRotation = new System.Windows.Forms.ToolStripButton();
		this.toolStripButtonMove = new System.Windows.Forms.ToolStripButton();
		this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
		this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
		this.toolStripMenuItemOrtho = new System.Windows.Forms.ToolStripMenuItem();
		this.toolStripMenuItemTop = new System.Windows.Forms.ToolStripMenuItem();
		this.toolStripMenuItemFront = new System.Windows.Forms.ToolStripMenuItem();
		this.toolStripMenuItemBack = new System.Windows.Forms.ToolStripMenuItem();
		this.toolStripMenuItemSide = new System.Windows.Forms.ToolStripMenuItem();
		this.toolStripMenuItemBottom = new System.Windows.Forms.ToolStripMenuItem();
		this.toolStripButtonBorder = new System.Windows.Forms.ToolStripButton();
		this.toolStripButtonCenter = new System.Windows.Forms.ToolStripButton();
		this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
		this.timerRequest = new System.Windows.Forms.Timer(this.components);
		this.waitControl = new SurferBuddy.Controls.WaitControl();
		this.toolStrip.SuspendLayout();
		base.SuspendLayout();
		this.glControl.BackColor = System.Drawing.Color.Black;
		this.glControl.Dock = System.Windows.Forms.DockStyle.Fill;
		this.glControl.Location = new System.Drawing.Point(0, 0);
		this.glControl.Name = "glControl";
		this.glControl.Size = new System.Drawing.Size(523, 383);
		this.glControl.TabIndex = 0;
		this.glControl.VSync = false;
		this.timer.Tick += new System.EventHandler(timer_Tick);
		this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[6] { this.toolStripButtonRotation, this.toolStripButtonMove, this.toolStripSeparator1, this.toolStripDropDownButton1, this.toolStripButtonBorder, this.toolStripButtonCenter });
		this.toolStrip.Location = new System.Drawing.Point(0, 0);
		this.toolStrip.Name = "toolStrip";
		this.toolStrip.Size = new System.Drawing.Size(523, 39);
		this.toolStrip.TabIndex = 1;
		this.toolStrip.Text = "toolStrip1";
		this.toolStripButtonRotation.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		this.toolStripButtonRotation.Image = SurferBuddy.Properties.Resources.rotate_32x32;
		this.toolStripButtonRotation.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.toolStripButtonRotation.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.toolStripButtonRotation.Name = "toolStripButtonRotation";
		this.toolStripButtonRotation.Size = new System.Drawing.Size(36, 36);
		this.toolStripButtonRotation.Text = "Rotation";
		this.toolStripButtonRotation.Click += new System.EventHandler(toolStripButtonRotation_Click);
		this.toolStripButtonMove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		this.toolStripButtonMove.Image = SurferBuddy.Properties.Resources.move_32x32;
		this.toolStripButtonMove.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.toolStripButtonMove.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.toolStripButtonMove.Name = "toolStripButtonMove";
		this.toolStripButtonMove.Size = new System.Drawing.Size(36, 36);
		this.toolStripButtonMove.Text = "Move";
		this.toolStripButtonMove.Click += new System.EventHandler(toolStripButtonMove_Click);
		this.toolStripSeparator1.Name = "toolStripSeparator1";
		this.toolStripSeparator1.Size = new System.Drawing.Size(6, 39);
		this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[6] { this.toolStripMenuItemOrtho, this.toolStripMenuItemTop, this.toolStripMenuItemFront, this.toolStripMenuItemBack, this.toolStripMenuItemSide, this.toolStripMenuItemBottom });
		this.toolStripDropDownButton1.Image = SurferBuddy.Properties.Resources._3d_view;
		this.toolStripDropDownButton1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
		this.toolStripDropDownButton1.Size = new System.Drawing.Size(45, 36);
		this.toolStripDropDownButton1.Text = "toolStripDropDownButton1";
		this.toolStripDropDownButton1.ToolTipText = "3D View Mode";
		this.toolStripMenuItemOrtho.Image = SurferBuddy.Properties.Resources._3d_view;
		this.toolStripMenuItemOrtho.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.toolStripMenuItemOrtho.Name = "toolStripMenuItemOrtho";
		this.toolStripMenuItemOrtho.Size = new System.Drawing.Size(158, 38);
		this.toolStripMenuItemOrtho.Text = "Ortho View";
		this.toolStripMenuItemOrtho.Click += new System.EventHandler(toolStripMenuItemOrtho_Click);
		this.toolStripMenuItemTop.Image = SurferBuddy.Properties.Resources._3d_top;
		this.toolStripMenuItemTop.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.toolStripMenuItemTop.Name = "toolStripMenuItemTop";
		this.toolStripMenuItemTop.Size = new System.Drawing.Size(158, 38);
		this.toolStripMenuItemTop.Text = "Top View";
		this.toolStripMenuItemTop.Click += new System.EventHandler(toolStripMenuItemTop_Click);
		this.toolStripMenuItemFront.Image = SurferBuddy.Properties.Resources._3d_front;
		this.toolStripMenuItemFront.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.toolStripMenuItemFront.Name = "toolStripMenuItemFront";
		this.toolStripMenuItemFront.Size = new System.Drawing.Size(158, 38);
		this.toolStripMenuItemFront.Text = "Front View";
		this.toolStripMenuItemFront.Click += new System.EventHandler(toolStripMenuItemFront_Click);
		this.toolStripMenuItemBack.Image = SurferBuddy.Properties.Resources._3d_back;
		this.toolStripMenuItemBack.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.toolStripMenuItemBack.Name = "toolStripMenuItemBack";
		this.toolStripMenuItemBack.Size = new System.Drawing.Size(158, 38);
		this.toolStripMenuItemBack.Text = "Back View";
		this.toolStripMenuItemBack.Click += new System.EventHandler(toolStripMenuItemBack_Click);
		this.toolStripMenuItemSide.Image = SurferBuddy.Properties.Resources._3d_leftside;
		this.toolStripMenuItemSide.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.toolStripMenuItemSide.Name = "toolStripMenuItemSide";
		this.toolStripMenuItemSide.Size = new System.Drawing.Size(158, 38);
		this.toolStripMenuItemSide.Text = "Side View";
		this.toolStripMenuItemSide.Click += new System.EventHandler(toolStripMenuItemSide_Click);
		this.toolStripMenuItemBottom.Image = SurferBuddy.Properties.Resources._3d_bottom;
		this.toolStripMenuItemBottom.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.toolStripMenuItemBottom.Name = "toolStripMenuItemBottom";
		this.toolStripMenuItemBottom.Size = new System.Drawing.Size(158, 38);
		this.toolStripMenuItemBottom.Text = "Bottom View";
		this.toolStripMenuItemBottom.Click += new System.EventHandler(toolStripMenuItemBottom_Click);
		this.toolStripButtonBorder.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		this.toolStripButtonBorder.Image = SurferBuddy.Properties.Resources.border_32x32;
		this.toolStripButtonBorder.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.toolStripButtonBorder.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.toolStripButtonBorder.Name = "toolStripButtonBorder";
		this.toolStripButtonBorder.Size = new System.Drawing.Size(36, 36);
		this.toolStripButtonBorder.Text = "toolStripButton1";
		this.toolStripButtonBorder.ToolTipText = "Border View";
		this.toolStripButtonBorder.Click += new System.EventHandler(toolStripButtonBorder_Click);
		this.toolStripButtonCenter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		this.toolStripButtonCenter.Image = SurferBuddy.Properties.Resources.center_32x32;
		this.toolStripButtonCenter.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.toolStripButtonCenter.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.toolStripButtonCenter.Name = "toolStripButtonCenter";
		this.toolStripButtonCenter.Size = new System.Drawing.Size(36, 36);
		this.toolStripButtonCenter.Text = "toolStripButton1";
		this.toolStripButtonCenter.ToolTipText = "Object Center Move";
		this.toolStripButtonCenter.Click += new System.EventHandler(toolStripButtonCenter_Click);
		this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorker_DoWork);
		this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
		this.timerRequest.Tick += new System.EventHandler(timerRequest_Tick);
		this.waitControl.Anchor = System.Windows.Forms.AnchorStyles.None;
		this.waitControl.BackColor = System.Drawing.Color.DarkRed;
		this.waitControl.Location = new System.Drawing.Point(233, 148);
		this.waitControl.Name = "waitControl";
		this.waitControl.Size = new System.Drawing.Size(51, 51);
		this.waitControl.TabIndex = 2;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(this.waitControl);
		base.Controls.Add(this.toolStrip);
		base.Controls.Add(this.glControl);
		base.Name = "ThreeDViewer";
		base.Size = new System.Drawing.Size(523, 383);
		base.ControlRemoved += new System.Windows.Forms.ControlEventHandler(ThreeDViewer_ControlRemoved);
		this.toolStrip.ResumeLayout(false);
		this.toolStrip.PerformLayout();
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
