using System;
using System.Linq;
using controls;
using services;
using UnityEngine;
using Xunit;

namespace Tests.Client.Screens
{
	public class ZzDebugTests : ScreensTestBase
	{
		[Fact]
		public void Debug1()
		{
			BootToHome();
			var go = AppManager.Flow.GoToPlace(AppPlace.PopupBoosterSelect);
			Console.WriteLine("DEBUG " + go.name + " " + AppPlace.PopupBoosterSelect.GetPrefabType() + " : " + string.Join(",", go.GetComponents<Component>().Select(c => c.GetType().FullName)));
		}
	}
}
