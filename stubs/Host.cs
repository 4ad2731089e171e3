// Stand-in for the host cellar application: only the members that the preview plug-in uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace OpenCellar.Framework.Core
{
	public class Image : IDisposable
	{
		public Image( byte[] data )
		{
			m_data = data;
		}

		// A bitmap of its own, valid after this Image is disposed; throws when the data is no picture.
		public System.Drawing.Image GetImage()
		{
			using ( MemoryStream stream = new MemoryStream( m_data ) )
			using ( System.Drawing.Image image = System.Drawing.Image.FromStream( stream ) )
			{
				return new Bitmap( image );
			}
		}

		public void Dispose()
		{
			m_data = null;
		}

		private byte[] m_data;
	}
}

namespace OpenCellar.Application
{
	public enum WineColor { Red, White, Rose }

	public class Named
	{
		public string Name { get; set; } = string.Empty;
	}

	public class Wine
	{
		public string Name { get; set; } = string.Empty;
		public int Year { get; set; }
		public int Bottles { get; set; }
		public bool ManualManagement { get; set; }
		public List<RackItem> RackItems { get; } = new List<RackItem>();
		public Named Country { get; } = new Named();
		public Named Area { get; } = new Named();
		public Named Cepage { get; } = new Named();
		public Named Appellation { get; } = new Named();
		public int ConsumeMin { get; set; }
		public int ConsumeMax { get; set; }
		public int BestMin { get; set; }
		public int BestMax { get; set; }
		public WineColor Color { get; set; }
		// The label picture's file contents.
		public byte[] ImageData { get; set; }

		public bool HasImage()
		{
			return ImageData != null;
		}

		// A new Image on each get: the caller disposes it.
		public OpenCellar.Framework.Core.Image Image
		{
			get { return HasImage() ? new OpenCellar.Framework.Core.Image( ImageData ) : null; }
		}
	}

	public class RackItem
	{
		public RackItem( Wine wine )
		{
			Wine = wine;
			wine.RackItems.Add( this );
		}

		public Wine Wine { get; }
	}

	public static class Utility
	{
		public static System.Drawing.Color GetWineColor( Wine wine )
		{
			switch ( wine.Color )
			{
				case WineColor.White: return System.Drawing.Color.FromArgb( 238, 214, 120 );
				case WineColor.Rose: return System.Drawing.Color.FromArgb( 240, 128, 150 );
				default: return System.Drawing.Color.FromArgb( 128, 0, 32 );
			}
		}
	}

	public abstract class DefaultWinePreview
	{
		protected DefaultWinePreview( string name, int width, int height )
		{
			Name = name;
			Size = new Size( width, height );
		}

		public string Name { get; }
		public Size Size { get; }
		protected Font Font { get; } = new Font( FontFamily.GenericSansSerif, 6f );
		protected Font TitleFont { get; } = new Font( FontFamily.GenericSansSerif, 8f, FontStyle.Bold );
		protected StringFormat stringFormat = new StringFormat( StringFormatFlags.NoWrap )
			{ LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };

		public abstract void Draw( Graphics graphics, RackItem item );
	}
}
