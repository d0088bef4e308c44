/*
 * A fixed 32×32 grid that shows one unscaled image; SetImage loads a bitmap from a relative URI
 * and clears earlier children, so only the new image remains.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SuperShootEmUp.Components
{
	public class Target : Grid
	{
		public Target()
		{
			this.Width = 32;
			this.Height = 32;
		}

        public void SetImage(string url)
        {
            BitmapImage bi = new BitmapImage(new Uri(url, UriKind.Relative));

			Image image = new Image()
			{
				Source = bi,
                Stretch = System.Windows.Media.Stretch.None
			};

            this.Children.Clear();
			this.Children.Add(image);
		}
	}
}
