using System;
using GUICore;

namespace GUIExample
{
	static class Program
	{
		/// <summary>
		/// GUIApp.Main checks the licence first; only a licensed start builds MainForm.
		/// </summary>
		[STAThread]
		static void Main(string[] args) => GUIApp.Main<MainForm>(args);
	}
}
