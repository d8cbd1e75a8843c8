using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalvavoCommonDotNet
{
	/// <summary>
	/// Square-cornered rectangle that fills its area; the content background of MessageCenterWindow.
	/// </summary>
	public class ActuatingEdgesSquaredRectangle : Border
	{
		public ActuatingEdgesSquaredRectangle()
		{
			Background = new SolidColorBrush(Color.FromArgb(255, 0x3a, 0x3a, 0x3a));
			BorderBrush = new SolidColorBrush(Color.FromArgb(0x40, 0xff, 0xff, 0xff));
			BorderThickness = new Thickness(1);
		}
	}
}
