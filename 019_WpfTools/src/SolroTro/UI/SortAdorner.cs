using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows;

namespace SolroTro.UI
{
	/// <summary>
	/// SortAdorner
	/// </summary>
	public class SortAdorner : Adorner
	{
		/// <summary>
		/// Defines the geometry for a descending direction mark in a list view.
		/// </summary>
		private static readonly Geometry DESCENDING_GEOMETRY = Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");

		/// <summary>
		/// Defines the geometry for an ascending direction mark in a list view.
		/// </summary>
		private static readonly Geometry ASCENDING_GEOMETRY = Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");

		/// <summary>
		/// The direction of the sort arrow.
		/// </summary>
		private ListSortDirection direction;

		/// <summary>
		/// Gets the direction of the adorner.
		/// </summary>
		public ListSortDirection Direction
		{
			get { return direction; }
			private set { direction = value; }
		}

		/// <summary>
		/// Draws the sort arrow at the right side of the adorned element.
		/// Nothing is drawn if the element is narrower than 20.
		/// </summary>
		/// <param name="drawingContext"></param>
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			if (this.AdornedElement.RenderSize.Width < 20)
			{
				return;
			}

			drawingContext.PushTransform(new TranslateTransform(this.AdornedElement.RenderSize.Width - 15, (this.AdornedElement.RenderSize.Height - 5) / 2));
			drawingContext.DrawGeometry(Brushes.Black, null, this.Direction == ListSortDirection.Ascending ? ASCENDING_GEOMETRY : DESCENDING_GEOMETRY);
			drawingContext.Pop();
		}

		/// <summary>
		/// Initialized the instance.
		/// </summary>
		/// <param name="element">The adorned element.</param>
		/// <param name="direction">The rotation of the sort arrow.</param>
		public SortAdorner(UIElement element, ListSortDirection direction)
			: base(element)
		{
			this.Direction = direction;
		}
	}
}
