/*
 * Renders a fixed-size preview card for a rack item's wine: a title band shaded from the wine's
 * colour, a label thumbnail of at most 60x60, and text lines for origin, appellation and drinking
 * windows. Draw first calls CacheBitmap, which reloads and rescales the thumbnail only when a
 * different wine instance arrives. It then composes the card on an off-screen bitmap and copies it
 * to the caller's graphics. DrawInfos reads the cached wine field, so it depends on CacheBitmap
 * having run first.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using OpenCellar.Application;
using OpenCellar.Framework.Core;

namespace OpenCellar.CustomPreview2
{
	#region BottlesPreview
	public class BottlesPreview : DefaultWinePreview
	{
		#region Constructor
		/// <summary>
		/// Passes the display title and the shared card size to the base preview.
		/// </summary>
		public BottlesPreview() : base( "Etiquette et nombre de bouteilles", 
			BottlesPreview.SIZE.Width, BottlesPreview.SIZE.Height )
		{
		}
		~BottlesPreview()
		{
			ClearBitmap();
		}
		#endregion // Constructor

		#region Methods

		/// <summary>
		/// Calling this again after it has run does nothing, because the field is set to null once
		/// the image is disposed.
		/// </summary>
		private void ClearBitmap()
		{
			if ( m_wineImage != null )
			{
				m_wineImage.Dispose();
				m_wineImage = null;
			}
		}

		public override void Draw(Graphics graphics, RackItem item)
		{
			CacheBitmap(item.Wine);

			// Drawing on an off-screen bitmap and copying it unscaled lets the target receive the
			// finished card in a single draw.
			Bitmap btm = new Bitmap( BottlesPreview.SIZE.Width, BottlesPreview.SIZE.Height );
			Graphics g = Graphics.FromImage( btm );
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.Clear( System.Drawing.Color.WhiteSmoke );

			DrawThumb( g, new Rectangle( 10, 35, 60, 60 ) );
			Rectangle bounds = new Rectangle(0, 0, SIZE.Width, SIZE.Height );
			// DrawRectangle strokes the pixel at Width and Height, so shrinking 230x112 to 229x111
			// keeps the right and bottom border lines inside the bitmap.
			bounds.Width -= 1;
			bounds.Height -= 1;
			using ( Pen pen = new Pen( Color.Black ) )
			{
				g.DrawRectangle( pen, bounds );
			}
			DrawInfos( g, bounds );

			graphics.DrawImageUnscaled( btm, 0, 0 );
			btm.Dispose();
			g.Dispose();
		}

		private void CacheBitmap( Wine wine )
		{
			// This is a reference comparison. The wine is stored even when it has no image, so the
			// same wine is not reloaded on the next draw.
			if ( m_wine != wine )
			{
				ClearBitmap();
				m_wine = wine;
				if ( m_wine.HasImage() )
				{
					OpenCellar.Framework.Core.Image image = wine.Image;
					if ( image != null )
					{
						try
						{
							m_wineImage = image.GetImage();
							// Images that already fit in 60x60 keep their size; only larger ones
							// are scaled down.
							if ( m_wineImage.Width > 60 || m_wineImage.Height > 60 )
							{
								if ( m_wineImage.Width > m_wineImage.Height )
								{
									// Scale so the longer side becomes 60 and keep the aspect
									// ratio; a 120x80 label becomes 60x40.
									Bitmap btm = new Bitmap( m_wineImage, 60, (int)( 60.0f*m_wineImage.Height/m_wineImage.Width ) );
									m_wineImage.Dispose();
									m_wineImage = btm;
								}
								else if ( m_wineImage.Width < m_wineImage.Height )
								{
									// A tall image, for example 80x120, becomes 40x60.
									Bitmap btm = new Bitmap( m_wineImage, (int)( 60.0f*m_wineImage.Width/m_wineImage.Height ), 60 );
									m_wineImage.Dispose();
									m_wineImage = btm;
								}
								else
								{
									Bitmap btm = new Bitmap( m_wineImage, 60, 60 );
									m_wineImage.Dispose();
									m_wineImage = btm;
								}
							}
						}
						catch
						{
							// If loading or scaling fails, no thumbnail is kept, and DrawThumb
							// then draws only the empty frame.
							ClearBitmap();
						}
						finally
						{
							// The source image is disposed on every path; the cache keeps only the
							// object returned by GetImage or its scaled copy.
							if ( image != null )
							{
								image.Dispose();
								image = null;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Centres the thumbnail in bounds along whichever side is shorter than 60; for example, a
		/// 60x40 image in the 60x60 box at (10,35) is drawn at (10,45). The frame is drawn whether
		/// or not an image exists.
		/// </summary>
		private void DrawThumb(Graphics g, Rectangle bounds)
		{
			if ( m_wineImage != null )
			{
				if ( m_wineImage.Width == 60 &&
					m_wineImage.Height < 60 )
				{
					g.DrawImage( m_wineImage, bounds.X, bounds.Y + ( ( bounds.Height - m_wineImage.Height ) / 2 ) );
				}
				else if ( m_wineImage.Width == 60 &&
					m_wineImage.Height == 60 )
				{
					g.DrawImage( m_wineImage, bounds.X, bounds.Y );
				}
				else if ( m_wineImage.Width < 60 &&
					m_wineImage.Height == 60 )
				{
					g.DrawImage( m_wineImage, bounds.X + ( ( bounds.Width - m_wineImage.Width ) / 2 ), bounds.Y );
				}
				else
				{
					g.DrawImage( m_wineImage,
						bounds.X + ( ( bounds.Width - m_wineImage.Width ) / 2 ),
						bounds.Y + ( ( bounds.Height - m_wineImage.Height ) / 2 ) );
				}
			}
			using ( Pen pen = new Pen( Color.Black ) )
			{
				g.DrawRectangle( pen, bounds );
			}
		}

		private void DrawInfos( Graphics g, Rectangle bounds )
		{
			// The title band covers the top 32 pixels of the card.
			Rectangle rect = new Rectangle( new Point( bounds.X, bounds.Y ), 
				new Size( bounds.Width, 32 ) );

			using ( SolidBrush brush = new SolidBrush( System.Drawing.Color.Black ) )
			{
				using ( Pen pen = new Pen( System.Drawing.Color.Black ) )
				{
					g.DrawLine( pen, new Point( 0, 32 ), new Point( bounds.Width, 32 ) );
				}

				using ( LinearGradientBrush lgb = new LinearGradientBrush( rect, Utility.GetWineColor(m_wine), System.Drawing.Color.WhiteSmoke, LinearGradientMode.Vertical ) )
				{
					g.FillRectangle( lgb, rect );
									
					// Builds the title as year, name and count: the year is omitted when 0, a
					// blank name gets a placeholder, and the count is the stored bottle number
					// under manual management, otherwise the number of rack items.
					string name = string.Empty;
					if ( m_wine.Year != 0 )
					{
						name += m_wine.Year + " - ";
					}
					if ( m_wine.Name.Trim() != string.Empty )
					{
						name += m_wine.Name.Trim();
					}
					else
					{
						name += "Vin sans nom";
					}
					if ( m_wine.ManualManagement )
					{
						name += " (" + m_wine.Bottles + ")";
					}
					else
					{
						name += " (" + m_wine.RackItems.Count + ")";
					}

					rect.X += 4;
					rect.Width -= 4;
					g.DrawString( name, TitleFont, brush, rect, stringFormat );

					// The text lines start at x=74, just right of the thumbnail box (10+60), at y
					// 35, 52 and 70.
					rect = new Rectangle( bounds.X + 74, bounds.Y + 35, bounds.Width - 74, 16 );
					StringBuilder label = new StringBuilder();
					
					string tmp = m_wine.Country.Name.Trim();
					if ( tmp != null && tmp != string.Empty )
					{
						label.Append( tmp + " - " );
					}
					tmp = m_wine.Area.Name.Trim();
					if ( tmp != null && tmp != string.Empty )
					{
						label.Append( tmp + " - " );
					}
					tmp = m_wine.Cepage.Name.Trim();
					if ( tmp != null && tmp != string.Empty )
					{
						label.Append( tmp + " - " );
					}
					
					// Each non-empty part is followed by " - ", so trimming and then dropping the
					// final dash turns "France - Bordeaux - " into "France - Bordeaux".
					tmp = label.ToString().Trim();
					if ( tmp.EndsWith( "-"  ) )
					{
						tmp = tmp.Substring( 0, tmp.Length - 1 );
					}

					g.DrawString( tmp, Font, brush, rect, stringFormat );

					rect = new Rectangle( bounds.X + 74, bounds.Y + 52, bounds.Width - 74, 16 );
					g.DrawString( m_wine.Appellation.Name.Trim(), Font, brush, rect, stringFormat );

					rect = new Rectangle( bounds.X + 74, bounds.Y + 70, bounds.Width - 74, 16 );
					tmp = string.Empty;
					// Each drinking window is shown only when both of its bounds are positive; if
					// neither applies, the line is not drawn.
					if ( m_wine.ConsumeMin > 0 && m_wine.ConsumeMax > 0 )
					{
						tmp = "Bo. " + m_wine.ConsumeMin + " à " + m_wine.ConsumeMax;
					}
					if ( m_wine.BestMin > 0 && m_wine.BestMax > 0 )
					{
						if ( tmp != string.Empty )
						{
							tmp += " ";
						}
						tmp += "Ap. " + m_wine.BestMin + " à " + m_wine.BestMax;
					}
					if ( tmp != string.Empty )
					{
						g.DrawString( tmp, Font, brush, rect, stringFormat );
					}
				}
			}
		}
		#endregion Methods

		#region Private members
		/// <summary>
		/// This single size sets the base preview size and the off-screen bitmap size.
		/// </summary>
		private static System.Drawing.Size SIZE = new System.Drawing.Size( 230, 112 );

		private Wine m_wine = null;
		private System.Drawing.Image m_wineImage = null;
		#endregion // Private members
	}
	#endregion // BottlesPreview
}
