/*
 * A RadioButton subtype with no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;


namespace Agent.UI
{
    public class ViewSelectorButton : RadioButton
    {
        public ViewSelectorButton()
        {
        }
    }  
}
