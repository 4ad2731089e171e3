/*
 * xUnit tests that draw BottlesPreview cards into 230×112 bitmaps and check pixels: frame points,
 * band colour, thumbnail place, and whole-card equality standing for equal text between two wines.
 * One test reuses a single preview to check when its thumbnail is rebuilt.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using OpenCellar.Application;
using OpenCellar.CustomPreview2;
using Xunit;

public class PreviewTests
{
	// Draws the wine's first rack slot as the host does, adding one slot when it has none.
	static Bitmap Render( Wine wine, BottlesPreview preview = null )
	{
		preview = preview ?? new BottlesPreview();
		Bitmap bitmap = new Bitmap( 230, 112 );
		using ( Graphics graphics = Graphics.FromImage( bitmap ) )
		{
			preview.Draw( graphics, wine.RackItems.Count > 0 ? wine.RackItems[0] : new RackItem( wine ) );
		}
		return bitmap;
	}

	static byte[] Picture( int width, int height, Color color )
	{
		using ( Bitmap bitmap = new Bitmap( width, height ) )
		using ( MemoryStream stream = new MemoryStream() )
		{
			using ( Graphics graphics = Graphics.FromImage( bitmap ) )
			{
				graphics.Clear( color );
			}
			bitmap.Save( stream, ImageFormat.Png );
			return stream.ToArray();
		}
	}

	/// <summary>
	/// Loops over a's size only, so b must be at least as large; every render here is 230×112.
	/// </summary>
	static bool Same( Bitmap a, Bitmap b )
	{
		for ( int x = 0; x < a.Width; x++ )
			for ( int y = 0; y < a.Height; y++ )
				if ( a.GetPixel( x, y ) != b.GetPixel( x, y ) )
					return false;
		return true;
	}

	static bool Near( Color a, Color b )
	{
		// Sums the channel differences: 3 per channel gives 9 and passes, 4 per channel gives 12
		// and fails.
		return Math.Abs( a.R - b.R ) + Math.Abs( a.G - b.G ) + Math.Abs( a.B - b.B ) < 12;
	}

	[Fact]
	public void DrawsTheCardAtTheHostsSize()
	{
		BottlesPreview preview = new BottlesPreview();
		Assert.Equal( "Etiquette et nombre de bouteilles", preview.Name );
		Assert.Equal( new Size( 230, 112 ), preview.Size );
		Bitmap card = Render( new Wine(), preview );
		foreach ( Point p in new[] { new Point( 229, 60 ), new Point( 100, 111 ), new Point( 0, 60 ), new Point( 10, 60 ), new Point( 70, 60 ), new Point( 40, 95 ), new Point( 150, 32 ) } )
			Assert.True( Near( card.GetPixel( p.X, p.Y ), Color.Black ), p.ToString() );
		Assert.True( Near( card.GetPixel( 150, 60 ), Color.WhiteSmoke ) );
		// Pixels at x 200 and 228 must match on rows 1 to 31, so nothing drawn there varies along
		// that stretch.
		for ( int y = 1; y < 32; y++ )
			Assert.Equal( card.GetPixel( 200, y ), card.GetPixel( 228, y ) );
	}

	[Theory]
	[InlineData( WineColor.Red )]
	[InlineData( WineColor.White )]
	public void BandTopIsTheWinesColour( WineColor kind )
	{
		Wine wine = new Wine { Color = kind };
		Assert.True( Near( Render( wine ).GetPixel( 150, 0 ), Utility.GetWineColor( wine ) ) );
	}

	[Fact]
	public void TitleShowsYearNameAndCount()
	{
		// Equal renders stand for equal text: the title reads year, " - ", name; a blank name
		// becomes "Vin sans nom"; with ManualManagement the count is Bottles, otherwise the number
		// of rack slots.
		Assert.True( Same( Render( new Wine { Year = 2015, Name = "X" } ), Render( new Wine { Name = "2015 - X" } ) ) );
		Assert.True( Same( Render( new Wine { Name = "  " } ), Render( new Wine { Name = "Vin sans nom" } ) ) );
		Assert.False( Same( Render( new Wine() ), Render( new Wine { Name = "Autre" } ) ) );
		Wine slots = new Wine();
		for ( int i = 0; i < 3; i++ )
			new RackItem( slots );
		Assert.True( Same( Render( new Wine { ManualManagement = true, Bottles = 3 } ), Render( slots ) ) );
	}

	[Fact]
	public void DetailsLeaveOutBlankPartsAndHalfRanges()
	{
		// Empty Area and Appellation add nothing and Country and Cepage join with " - ";
		// ConsumeMin without ConsumeMax and BestMax without BestMin draw nothing, while a full
		// 2020 to 2025 range does.
		Wine wine = new Wine { ConsumeMin = 2020, BestMax = 2030 };
		wine.Country.Name = "France";
		wine.Cepage.Name = "Merlot";
		Wine plain = new Wine();
		plain.Country.Name = "France - Merlot";
		Assert.True( Same( Render( wine ), Render( plain ) ) );
		plain.ConsumeMax = 2025;
		plain.ConsumeMin = 2020;
		Assert.False( Same( Render( wine ), Render( plain ) ) );
	}

	// A picture of the given size lands, fitted and centred, on the given rectangle of the frame.
	[Theory]
	[InlineData( 120, 80, 10, 45, 60, 40 )]
	[InlineData( 80, 120, 20, 35, 40, 60 )]
	[InlineData( 90, 90, 10, 35, 60, 60 )]
	[InlineData( 30, 20, 25, 55, 30, 20 )]
	public void ThumbnailIsFittedAndCentred( int width, int height, int x, int y, int w, int h )
	{
		// A 120×80 picture fits the 60×60 box at (10, 35) at half scale, 60×40, centred down to y
		// 45; a 30×20 one keeps its size, centred at (25, 55).
		Bitmap card = Render( new Wine { ImageData = Picture( width, height, Color.Blue ) } );
		Assert.True( Near( card.GetPixel( x + 1, y + 1 ), Color.Blue ) );
		Assert.True( Near( card.GetPixel( x + w - 2, y + h - 2 ), Color.Blue ) );
		foreach ( Point p in new[] { new Point( x - 1, y + h / 2 ), new Point( x + w, y + h / 2 ), new Point( x + w / 2, y - 1 ), new Point( x + w / 2, y + h ) } )
			Assert.False( Near( card.GetPixel( p.X, p.Y ), Color.Blue ), p.ToString() );
	}

	[Fact]
	public void ThumbnailIsRebuiltOnlyForAnotherWine()
	{
		BottlesPreview preview = new BottlesPreview();
		Wine wine = new Wine { ImageData = Picture( 60, 60, Color.Blue ) };
		// (40, 65) is the centre of the 60×60 picture's box; new bytes on the same Wine still show
		// blue, a new Wine with them shows lime, and bytes that are no picture leave the box
		// WhiteSmoke.
		Render( wine, preview );
		wine.ImageData = Picture( 60, 60, Color.Lime );
		Assert.True( Near( Render( wine, preview ).GetPixel( 40, 65 ), Color.Blue ) );
		Assert.True( Near( Render( new Wine { ImageData = wine.ImageData }, preview ).GetPixel( 40, 65 ), Color.Lime ) );
		Assert.True( Near( Render( new Wine { ImageData = new byte[] { 1, 2, 3 } }, preview ).GetPixel( 40, 65 ), Color.WhiteSmoke ) );
	}
}
