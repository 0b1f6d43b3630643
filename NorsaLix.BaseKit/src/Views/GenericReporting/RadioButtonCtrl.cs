/*
 * Makes a group of Switch controls act like radio buttons, so that turning one on turns every
 * other registered switch off.
 */
using System;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Views.GenericReporting
{
	using Xamarin.Forms;

	public class RadioButtonCtrl
	{
		private List<Switch> RadioButtons { get; set; }

		public RadioButtonCtrl()
		{
			RadioButtons = new List<Switch>();
		}

		public RadioButtonCtrl(List<Switch> radioButtons)
		{
			RadioButtons = radioButtons;
			foreach (Switch s in RadioButtons)
				s.Toggled += this.OnRadioButtonEnabled;
		}

		public void Add(Switch radioButton)
		{
			radioButton.Toggled += this.OnRadioButtonEnabled;
			// A switch that is already on is disabled, so the user can't switch it off directly.
			if (radioButton.IsToggled)
				radioButton.IsEnabled = false;
			else
				radioButton.IsEnabled = true;
			RadioButtons.Add(radioButton);
		}

		public void OnRadioButtonEnabled(Object sender, ToggledEventArgs evArgs)
		{
			if (evArgs.Value) 
			{
				foreach (Switch s in RadioButtons) 
				{
					// Turning the other switches off raises Toggled with false, which the outer
					// check ignores.
					if (sender != s) 
					{
						s.IsToggled = false;
						s.IsEnabled = true;
					}
					else
					{
						s.IsEnabled = false;
					}
				}
			}

		}
	}
}
