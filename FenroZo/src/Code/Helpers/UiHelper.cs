/*
 * Walks up the visual tree from childObject, itself included, to the first element of type T. It
 * returns null when there is none or childObject is not a DependencyObject.
 */
using System.Windows;
using System.Windows.Media;

namespace FenroZo.Code.Helpers {

    public static class UiHelper {

        public static T GetVisualParent<T>(object childObject)
            where T : Visual {
            DependencyObject Child = childObject as DependencyObject;
            while ((Child != null) && !(Child is T))
                Child = VisualTreeHelper.GetParent(Child);
            return (T)Child;
        }

    }

}
