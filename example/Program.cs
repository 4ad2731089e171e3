// Does the host's part: builds one wine from the arguments, draws its preview and saves it as PNG.
// Usage: Example.exe out.png [Member=value ...]  (Wine members, Color=Red|White|Rose, Image=label file, Slots=N)
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using OpenCellar.Application;
using OpenCellar.CustomPreview2;

static class Program
{
	static void Main( string[] args )
	{
		Wine wine = new Wine();
		int slots = 1;
		// Index 0 is the output path saved at 53, so pairs start at 1; the split limit of 2 keeps
		// any later '=' inside the value, as in a file path.
		for ( int i = 1; i < args.Length; i++ )
		{
			string[] pair = args[i].Split( new[] { '=' }, 2 );
			if ( pair[0] == "Slots" )
			{
				slots = int.Parse( pair[1] );
			}
			else if ( pair[0] == "Image" )
			{
				wine.ImageData = File.ReadAllBytes( pair[1] );
			}
			else
			{
				PropertyInfo property = typeof( Wine ).GetProperty( pair[0] ) ?? throw new ArgumentException( "No Wine member " + pair[0] );
				Type type = property.PropertyType;
				// Named members have only a getter, so the text goes into the existing object's
				// Name instead of replacing it.
				if ( type == typeof( Named ) )
				{
					( (Named)property.GetValue( wine ) ).Name = pair[1];
				}
				else
				{
					// Enums parse by name ignoring case (Color=rose gives Rose); other types use
					// Convert.ChangeType, so Year=2015 becomes the int 2015.
					property.SetValue( wine, type.IsEnum ? Enum.Parse( type, pair[1], true ) : Convert.ChangeType( pair[1], type ) );
				}
			}
		}
		for ( int i = 0; i < slots; i++ )
		{
			new RackItem( wine );
		}

		BottlesPreview preview = new BottlesPreview();
		// The bitmap takes the preview's own Size, 230×112 by the tests, so the card fills it.
		using ( Bitmap bitmap = new Bitmap( preview.Size.Width, preview.Size.Height ) )
		using ( Graphics graphics = Graphics.FromImage( bitmap ) )
		{
			preview.Draw( graphics, wine.RackItems[0] );
			bitmap.Save( args[0], ImageFormat.Png );
		}
		Console.WriteLine( preview.Name );
	}
}
