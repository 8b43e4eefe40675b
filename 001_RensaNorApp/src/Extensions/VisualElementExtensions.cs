/*
 * Walks up the parent chain from an element to the nearest enclosing Page. It returns null when
 * the element is null or no ancestor is a Page.
 */
using Xamarin.Forms;

namespace RensaNor.App.Extensions
{
    public static class VisualElementExtensions
    {
        public static Page GetParentPage(this VisualElement element)
        {
            if (element == null) return null;

            // Starts at the parent, so an element that is itself a Page returns its enclosing
            // page, not itself.
            var currentParentElement = element.Parent;
            while (currentParentElement != null)
            {
                if (currentParentElement is Page)
                    return currentParentElement as Page;

                currentParentElement = currentParentElement.Parent;
            }
            return null;
        }
    }
}
