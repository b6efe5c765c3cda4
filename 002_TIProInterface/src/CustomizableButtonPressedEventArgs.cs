/*
 * Carries the event data for one configurable button changing between up and down.
 */
using System;

namespace TIProInterface
{
	public class CustomizableButtonPressedEventArgs : EventArgs
	{
		/// <summary>
		/// _0 to _5 are the bytes 0 to 5, and MAX has the value 6, which is the button count.
		/// </summary>
		public enum ButtonNumber : byte
		{
			_0,
			_1,
			_2,
			_3,
			_4,
			_5,
			MAX
		}
		public enum KeyState : byte
		{
			/// <summary>The key is not currently being pressed.</summary>
			Up,
			/// <summary>The key is currently being pressed.</summary>
			Down
		}
		// constructors
		public CustomizableButtonPressedEventArgs(ButtonNumber button, KeyState keyState)
		{
			Button = button;
			State = keyState;
		}
		// public properties
		/// <summary>Gets or sets the number of the button.</summary>
		public ButtonNumber Button { get; set; }
		/// <summary>Stores the state of this button, whether it is currently pressed down, or up. </summary>
		public KeyState State;
		/// <summary>Pretty print.</summary>
		/// <returns>The key state.</returns>
		public override string ToString()
		{
			// Prints the byte value, so button _3 held down gives {Button=3, State=Down}, and any
			// state other than Up prints Down.
			return "{Button=" + ((byte)this.Button).ToString() + ", State=" + (this.State == KeyState.Up ? "Up" : "Down") + "}";
		}
	}
}
