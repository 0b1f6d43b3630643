/*
 * Declares a StackLayout type built from a MainMenu, with no setup of its own.
 */
using NorsaLix.BaseKit.DTOs;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Layouts
{
    public class MainMenuLayout: StackLayout
    {
        public MainMenuLayout(MainMenu mainMenu)
        {            
        }
    }
}
