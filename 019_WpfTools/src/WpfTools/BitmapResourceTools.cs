using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WpfTools
{
	public static class BitmapResourceTools
	{
		/// <summary>
		/// Loads bitmap image from string. Returns the image source, or the default image if the requested one could not be loaded.
		/// </summary>
		/// <param name="imageUriString">The image URI string.</param>
		/// <returns>Image source.</returns>
		/// <exception cref="System.FormatException">Invalid URI path. There is probably a syntax error in the URI. </exception>
		/// <exception cref="System.UriFormatException">
		/// The URI is not in a valid absolute XML format, and a pack URI cannot be derived from
		/// the specified URI.
		/// </exception>
		public static ImageSource GetImageSourceFromUriString(string uriBase, string imageUriString, string defaultIfNotFound)
		{
			var returnValue = false;
			var image = new BitmapImage();
			BitmapImage defaultImage = null;

			// Try to set the requested image.
			image.BeginInit();

			try
			{
				// Support different kinds of string formats.
				if (imageUriString.StartsWith("pack://"))
				{
					image.UriSource = new System.Uri(imageUriString);
				}
				else
				{
					image.UriSource = new System.Uri(uriBase + imageUriString);
				}
			}
			catch (IOException)
			{
				image.UriSource = new System.Uri(uriBase + defaultIfNotFound);
			}
			catch (TargetInvocationException)
			{
				image.UriSource = new System.Uri(uriBase + defaultIfNotFound);
			}
			catch (System.Exception)
			{
				image.UriSource = new System.Uri(uriBase + defaultIfNotFound);
			}

			try
			{
				image.EndInit();
			}
			catch (IOException)
			{
				defaultImage = new BitmapImage();
				defaultImage.BeginInit();
				defaultImage.UriSource = new System.Uri(uriBase + defaultIfNotFound);

				try
				{
					defaultImage.EndInit();
					returnValue = true;
				}
				catch (IOException)
				{
				}
				catch (TargetInvocationException)
				{
				}
				catch (System.Exception)
				{
				}
			}

			if (returnValue)
			{
				return defaultImage;
			}

			return image;
		}

		public static ImageSource GetImageSourceFromUri(System.Uri imageUri, string defaultIfNotFound)
		{
			var returnValue = false;
			var image = new BitmapImage();
			BitmapImage defaultImage = null;

			string uriBaseServer = string.Empty;
			string uriString = imageUri.OriginalString;
			int idx = uriString.LastIndexOf('/');
			if (idx > 0)
			{
				uriBaseServer = uriString.Substring(0, idx);
			}

			// Try to set the requested image.
			image.BeginInit();

			try
			{
				image.UriSource = imageUri;
			}
			catch (IOException)
			{
				image.UriSource = new System.Uri(uriBaseServer + defaultIfNotFound);
			}
			catch (TargetInvocationException)
			{
				image.UriSource = new System.Uri(uriBaseServer + defaultIfNotFound);
			}
			catch (System.Exception)
			{
				image.UriSource = new System.Uri(uriBaseServer + defaultIfNotFound);
			}

			try
			{
				image.EndInit();
			}
			catch (IOException)
			{
				// The requested file is probably not found. Proceed with default image.
				defaultImage = new BitmapImage();
				defaultImage.BeginInit();
				defaultImage.UriSource = new System.Uri(uriBaseServer + defaultIfNotFound);

				// Try to set default image.
				try
				{
					defaultImage.EndInit();
					returnValue = true;
				}
				catch (IOException)
				{
				}
				catch (TargetInvocationException)
				{
				}
				catch (System.Exception)
				{
				}
			}

			if (returnValue)
			{
				return defaultImage;
			}

			return image;
		}

		/// <summary>
		/// Gets the image.
		/// </summary>
		/// <param name="filepath">The filepath.</param>
		/// <returns>Bitmap image object, or null if the image could not be decoded.</returns>
		/// <exception cref="ArgumentNullException">filepath</exception>
		/// <exception cref="ArgumentException">
		/// filepath is not a valid path.
		/// </exception>
		public static BitmapImage GetImage(string filepath)
		{
			BitmapImage returnvalue = null;
			var bits = File.ReadAllBytes(filepath);
			try
			{
				using (var mem = new MemoryStream(bits))
				{
					mem.Seek(0, SeekOrigin.Begin);
					BitmapImage bitmap = new BitmapImage();
					bitmap.BeginInit();
					bitmap.StreamSource = mem;
					bitmap.CacheOption = BitmapCacheOption.OnLoad;
					bitmap.EndInit();
					returnvalue = bitmap;
				}
			}
			catch (System.Exception ex)
			{
				Trace.TraceInformation("Error in loading Image: {0}", ex.Message);
			}

			return returnvalue;
		}
	}
}
