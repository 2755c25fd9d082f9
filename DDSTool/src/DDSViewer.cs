/*
 * A user control that draws one ByteBitmap stretched to fill the control. It owns the image it is
 * given: loading another one or calling ClearImage disposes the previous ByteBitmap. Unless
 * LockedSize is set, loading resizes the control to the image, and ZoomImage resizes it by a
 * factor of the image size.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SerzTools
{
	/// <summary>
	/// The viewer for a decoded texture image. Uses a byte array to allow for multiple bit depths.
	/// </summary>
	public class DDSViewer  : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		
		#region Constructor

		public DDSViewer()
		{
			InitializeComponent();
			// Double-buffered painting that repaints on every resize, so the stretched image is
			// redrawn at each new size.
			this.SetStyle( ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
				ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true );
			lockedSize = false;
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( this.components != null )
				{
					this.components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "DDSViewer";
			this.Size = new System.Drawing.Size(441, 448);
			this.ResumeLayout(false);

		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Loads the image in to a rendered picturebox style control.
		/// </summary>
		/// <param name="image">The processed image as a bitmap.</param>
		
		public void LoadImage( ByteBitmap image )
		{
			if( this.image != null )
			{
				// Disposes the old image before taking the new one, so a ByteBitmap passed here
				// must not be used elsewhere afterwards.
				ClearImage();
			}
			this.image = image;
			if( !lockedSize )
			{
				this.Size = image.Bitmap.Size;
			}
			this.Refresh();
		}

		#endregion

		#region Properities
		public SerzTools.ByteBitmap Image 
		{
			get 
			{
				return image;
			}
		}
		public bool LockedSize 
		{
			get 
			{
				return lockedSize;
			}
			set 
			{
				lockedSize = value;
			}
		}
		#endregion Properities

		#region Private Methods
		
		protected override void OnPaint( PaintEventArgs e )
		{
			if( image != null )
			{
				// Drawn into the full control size, so after ZoomImage or a locked size the image
				// is scaled rather than clipped.
				e.Graphics.DrawImage(image.Bitmap, new Rectangle( new Point( 0, 0 ), this.Size ) );
			}
			else
			{
				base.OnPaint (e);
			}
		}
		
		internal void ClearImage()
		{
			if( image != null )
			{
				image.Dispose();
				image = null;
			}
			this.Refresh();
		}

		/// <summary>
		/// The factor is applied directly: 1.5 turns a 256-pixel width into 384, and the cast to
		/// int drops fractions.
		/// </summary>
		internal void ZoomImage( float percentage )
		{
			if( image != null )
			{
				this.Size = new Size( (int)(image.Bitmap.Width * percentage), (int)(image.Bitmap.Height * percentage) );
			}
		}
		#endregion

		#region Private Variables
		private ByteBitmap image;
		private bool lockedSize;
		#endregion
	}
}
