/*
 * Colours list rows in alternating stripes: as each cell is set up, the base setup runs first,
 * then a ViewCell's root view gets EvenColor or OddColor by row index.
 */
using Xamarin.Forms;

namespace EvleVik.Controls.ListView
{
    public class XfAlternatingListView : Xamarin.Forms.ListView
    {
        public static readonly BindableProperty EvenColorProperty = BindableProperty.Create(
            nameof(EvenColor),
            typeof(Color),
            typeof(XfAlternatingListView),
            defaultValue: Color.Transparent);

        public static readonly BindableProperty OddColorProperty = BindableProperty.Create(
            nameof(OddColor),
            typeof(Color),
            typeof(XfAlternatingListView),
            defaultValue: Color.Transparent);

        public virtual Color EvenColor => (Color)GetValue(EvenColorProperty);

        public virtual Color OddColor => (Color)GetValue(OddColorProperty);

        public XfAlternatingListView()
        {
            RowHeight = -1;
            HasUnevenRows = true;
            SeparatorColor = Xamarin.Forms.Color.Black;
        }

        protected override void SetupContent(Cell content, int index)
        {
            base.SetupContent(content, index);
            if (content is ViewCell viewCell)
            {
                // Index 0 counts as even, so rows 0, 2 and 4 take EvenColor and rows 1 and 3 take
                // OddColor; cells that are not ViewCells stay uncoloured.
                viewCell.View.BackgroundColor = index % 2 == 0 ? this.EvenColor : this.OddColor;
            }
        }
    }
}
