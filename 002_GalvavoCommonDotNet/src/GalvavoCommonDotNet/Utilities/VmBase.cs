using System;
using System.ComponentModel;
using System.Globalization;

namespace GalvavoCommonDotNet.Utilities
{
	/// <summary>
	/// Base of the library's view models: property change notices, and the culture in which the
	/// library's resource strings are read.
	/// </summary>
	public class VmBase : INotifyPropertyChanged
	{
		/// <param name="strLanguageCode">Language code such as "de-DE"; null or empty keeps the UI culture.</param>
		public VmBase(string strLanguageCode)
		{
			if (!String.IsNullOrEmpty(strLanguageCode))
				Properties.Resources.Culture = new CultureInfo(strLanguageCode);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
