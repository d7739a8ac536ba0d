/*
 * Declares methods for converting between an object and an object array.
 */
using System.Windows;
using System.Windows.Controls;

namespace WP7Sliders
{
    public interface ISerializeObject
    {
        object[] Serialize(object target);

        object Deserialize(object[] data);
    }
}
