/*
 * Holds a decorator that publishes the pointer position over its child as a dependency property,
 * and a multi-value converter that averages numbers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace WpfApplication
{
	////////////////////////////////////////
	/// MouseTrackerDecorator
	public class MouseTrackerDecorator : Decorator
	{
		static MouseTrackerDecorator()
		{
		}
        private static readonly DependencyProperty MousePositionProperty = DependencyProperty.Register("MousePosition", typeof(Point), typeof(MouseTrackerDecorator));
		/// <summary>
		/// Moves the MouseMove handler from the old child to the new one, so a replaced child no
		/// longer updates MousePosition.
		/// </summary>
		public override UIElement Child
		{
			get
			{
				return base.Child;
			}
			set
			{
				if (Child != null)
				{
					Child.MouseMove -= new MouseEventHandler(Child_MouseMove);
				}
				base.Child = value;
				if (Child != null)
				{
					Child.MouseMove += new MouseEventHandler(Child_MouseMove);
				}
			}
		}
		public Point MousePosition
		{
			get
			{
				return (Point)GetValue(MousePositionProperty);
			}
			set
			{
				SetValue(MousePositionProperty, value);
			}
		}
		private void Child_MouseMove(object sender, MouseEventArgs e)
		{
			// The position is relative to the child, not to the decorator.
			MousePosition = e.GetPosition(Child);
		}
	}

	internal class Converter_GetAverage : System.Windows.Data.IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			int count = 0;
			double accu = 0;

			// Every value must be a boxed double, since anything else makes the cast throw. For
			// 10, 20 and 60 the result is 30; an empty array gives 0.
			foreach (var v in values)
			{
				double d = (double)v;
				accu += d;
				count++;
			}

			if (count != 0)
				return accu / count;
			else
				return 0.0;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
