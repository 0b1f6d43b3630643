/*
 * Login page subclass with no behavior of its own, registered in place of LoginPage and shown when
 * no session exists.
 */
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Pages.Branded;
using NorsaLix.BaseKit.Views.Builders;

using Xamarin.Forms;
using WelmeVik;

namespace WelmeVik.Pages
{
    public class ALVAVEXLoginPage : NorsaLix.BaseKit.Pages.Branded.BrandedLoginPage
    {
        public ALVAVEXLoginPage()
            : base()
        {
        }
    }
}
