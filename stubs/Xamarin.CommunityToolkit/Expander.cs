// Stand-in for Xamarin.CommunityToolkit's Expander: a header that is always shown and a content
// that is shown only while the expander is expanded.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum ExpandDirection
    {
        Down,
        Up,
        Left,
        Right
    }

    public enum ExpandState
    {
        Expanding,
        Expanded,
        Collapsing,
        Collapsed
    }

    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), propertyChanged: (b, o, n) => ((Expander)b).Arrange());

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), propertyChanged: (b, o, n) => ((Expander)b).Arrange());

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((Expander)b).Arrange());

        /// <summary>
        /// Direction is never read here. The toolkit expands in this direction, while this stub
        /// always stacks the content under the header.
        /// </summary>
        public static readonly BindableProperty DirectionProperty =
            BindableProperty.Create(nameof(Direction), typeof(ExpandDirection), typeof(Expander), ExpandDirection.Down);

        public static readonly BindableProperty StateProperty =
            BindableProperty.Create(nameof(State), typeof(ExpandState), typeof(Expander), ExpandState.Collapsed, BindingMode.OneWayToSource);

        public Expander()
        {
            Spacing = 0;
        }

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public ExpandDirection Direction
        {
            get => (ExpandDirection)GetValue(DirectionProperty);
            set => SetValue(DirectionProperty, value);
        }

        public ExpandState State
        {
            get => (ExpandState)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        public void ForceUpdateSize() => InvalidateLayout();

        private void Arrange()
        {
            Children.Clear();
            if (Header != null)
            {
                Children.Add(Header);
            }

            if (Content != null)
            {
                Content.IsVisible = IsExpanded;
                Children.Add(Content);
            }

            // State jumps straight to Expanded or Collapsed, with no animation and no Expanding or
            // Collapsing step. Tapping the header does not toggle IsExpanded here, unlike in the
            // toolkit.
            State = IsExpanded ? ExpandState.Expanded : ExpandState.Collapsed;
        }
    }
}
