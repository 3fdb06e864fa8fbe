using System;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Resources;
using System.Drawing;

namespace Gartaro.XUnity.TestStudio {
	#region Contentious [var]

	///////////////////////////////////////////////////////////////////////////////
	//
	//  Contentious [ass]
	//
	//  OleImageLoader.cs: is a class that represents a SPI through the ole32.dll 
	//  its goal is pulling up Win32 images (jpegs, png, bitmaps) from resource
	//  dlls (.toolbar).
	//
	///////////////////////////////////////////////////////////////////////////////
	#endregion

	#region [rgn] OleImageLoader

	/// <summary>
	/// Provides method to load a picture in a Win32 format through the Ole
	/// subsystem of the operating system.
	/// </summary>
	public class OleImageLoader 
	{
		/// <summary>
		/// OLE entry point.
		/// </summary>
		/// <param name="nResourceID"></param>
		/// <param name="ppvObj"></param>
		[DllImport("1033\\Toolbar.dll", ExactSpelling = true)]
		public static extern void LoadResPicture(uint nResourceID,
			[MarshalAs(UnmanagedType.IUnknown)] out object ppvObj);
	}
	
	/// <summary>
	/// It becomes AxHost helper to convert IPicture from AxHost to Image.
	/// </summary>
	public class PictureConverter : System.Windows.Forms.AxHost 
	{
		/// <summary>
		/// This is the color keyed as transparent in toolbar bitmaps. It must match exactly, with
		/// full alpha, because Color.Equals also compares alpha and how the color was created.
		/// </summary>
		private static readonly Color TransparentColor =
			Color.FromArgb(0, 254, 0);

		/// <summary>
		/// The id is handed to the AxHost base constructor. It is never instantiated as a control
		/// by this class.
		/// </summary>
		private const string BASE_GUID = "D3E34B21-9D75-101A-8C3D-00AA001A1652";

		/// <summary>
		/// Initializes the host with the base picture class id.
		/// </summary>
		public PictureConverter() : base(BASE_GUID) 
		{
		}

		/// <summary>
		/// Convert an Image to an IPictureDisp object suitable for assigning 
		/// to an OCX property that
		/// expects an IPictureDisp.
		/// </summary>
		/// <param name="image">The image to convert</param>
		/// <returns>The converted picture</returns>
		public static stdole.IPictureDisp IPictureDispFromImage(Image image) 
		{
			// GetIPictureDispFromPicture is a protected static helper of AxHost. Deriving from
			// AxHost is what makes it callable here.
			return (stdole.IPictureDisp) GetIPictureDispFromPicture(image);
		}

		/// <summary>
		/// Converts an image into a mask corresponding to the original image with
		/// transparency.
		/// </summary>
		/// <param name="bitmap"></param>
		/// <returns></returns>
		public static stdole.IPictureDisp CreateMaskFromBitmap(Bitmap bitmap) 
		{
			// The copy keeps the source bitmap unchanged. SetPixel needs a non-indexed pixel
			// format, which this Bitmap constructor yields.
			Bitmap maskedImage = new Bitmap(bitmap);
			for (int i = 0; i < bitmap.Height; i++) 
			{
				for (int j = 0; j < bitmap.Width; j++) 
				{
					// GetPixel takes x then y, so j is the column and i is the row.
					if (bitmap.GetPixel(j, i).Equals(TransparentColor))
					{
						// In the mask, transparent pixels become white and all others black. The
						// mask keeps the source's size.
						maskedImage.SetPixel(j, i, Color.White);
					}
					else 
					{
						maskedImage.SetPixel(j, i, Color.Black);
					}
				}
			}
			// The picture holds its own copy of the bitmap, so the mask image can go.
			stdole.IPictureDisp mask = (stdole.IPictureDisp) GetIPictureDispFromPicture(maskedImage);
			maskedImage.Dispose();
			return mask;
		}
	}
	#endregion
}
