/*
 * Turns a boolean binding value into a data grid selection mode, where true allows extended
 * multi-row selection and anything else gives single selection; converting back is not supported.
 */
using Avalonia.Controls;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace UapkiClient.ViewModels {

	public class MultiselectConverter : IValueConverter {

		public static MultiselectConverter Instance = new MultiselectConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// Null or non-bool values count as false, so they yield Single.
			var isMultiselect = value is bool b && b;
			return isMultiselect
				? DataGridSelectionMode.Extended
				: DataGridSelectionMode.Single;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}

}
