/*
 * Invokes click on an Escape key press, but not while AppManager.Flow reports it is animating.
 */
using System;
using UnityEngine;
using controls;

namespace view
{
	public class BackButtonHandler : MonoBehaviour
	{
		public event Action click;

		void Update()
		{
			if ( AppManager.Flow.IsAnimating )
			{
				return;
			}
			if ( Input.GetKeyDown( KeyCode.Escape ) )
			{
				if ( click != null )
				{
					click();
				}
			}
		}
	}
}
