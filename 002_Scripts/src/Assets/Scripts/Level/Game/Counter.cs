/*
 * Wraps a counter GameObject and plays its 'Appear' or 'Disappear' animation clip, fetching the
 * Animation component on each call.
 */
using UnityEngine;

namespace Assets.Scripts.Level.Game
{
	public class Counter
	{
		private readonly GameObject m_GameObject;

		public Counter(GameObject gameObject)
		{
			m_GameObject = gameObject;
		}

		public void OnAppear()
		{
			var anim = m_GameObject.GetComponent<Animation>();
			anim.Play("Appear");
		}

		public void OnComplete()
		{
			var anim = m_GameObject.GetComponent<Animation>();
			anim.Play("Disappear");
		}
	}
}
