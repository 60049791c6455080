/*
 * Runtime goal pen that animals are delivered into, whose scene object is built from
 * AnimalContainerData by CreateContainer. The instance tests points against its area polygon and a
 * separate touch polygon, and opens its doors when touched. It collects moving objects until the
 * target count is reached, at which point the counter plays its disappear animation. Animals are
 * accepted only while the door animation is playing.
 */
using Assets.Scripts.Level.Data;
using Assets.Scripts.Level.Types;
using Assets.Scripts.Level.Unity;
using Box2DX.Common;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Level.Game
{
	public class AnimalContainer
	{
		private readonly Vec2[] m_Points;
		private readonly Vec2[] m_TouchPoints;
		private readonly Target m_Target;
		private readonly List<MovingObject> m_MovingObjects = new List<MovingObject>();
		private readonly Animation m_Animation;
		private readonly Counter m_Counter;

		/// <summary>
		/// Places the instance under a shared 'Containers' node and strips its 'Points' and 'Touch'
		/// marker children. It then positions and orients it from the data's world-converted
		/// position and rotation.
		/// </summary>
		public static AnimalContainer CreateContainer(AnimalContainerData containerData)
		{
			var containersNode = UnityExtensions.GetOrCreateNode("Containers");

			var container = containerData.PrefabData.CreateInstance("Containers", true);

			Object.Destroy(container.GetChildObjectByName("Points"));
			Object.Destroy(container.GetChildObjectByName("Touch"));

			container.transform.parent = containersNode.transform;

			var pos = containerData.Position.ToWorld();
			var rot = UnityExtensions.GameOrientation(pos, containerData.Rotation);

			container.transform.position = pos;
			container.transform.rotation = rot;

			var counter = container.GetChildObjectByName("Counter");

			return new AnimalContainer(containerData, container, new Counter(counter));
		}

		public AnimalContainer(AnimalContainerData data, GameObject obj, Counter counter)
		{
			m_Points = data.Points;
			m_TouchPoints = data.TouchPoints;
			m_Target = data.Target;

			// Assumes the first child carries the Animation component with 'Idle' and 'Open_Doors'
			// clips.
			m_Animation = obj.transform.GetChild(0).animation;
			m_Animation.Play("Idle");

			m_Counter = counter;
		}

		public bool IsPointInside(Vec2 point)
		{
			return MyCollision.SimpleConvexPolyContainsPoint(point, m_Points);
		}

		public bool CanTakeAnimal()
		{
			return IsOpen && m_MovingObjects.Count < m_Target.AnimalCount;
		}

		public bool IsComplete()
		{
			return m_MovingObjects.Count == m_Target.AnimalCount;
		}

		public void AddMoving(MovingObject moving)
		{
			m_MovingObjects.Add(moving);

			moving.OnAddedToContainer();

			// Checked for equality, so OnComplete fires on the add that makes the count equal the
			// target.
			if (IsComplete())
			{
				OnComplete();
			}
		}

		public void OnComplete()
		{
			m_Counter.OnComplete();
		}

		public void Dispose()
		{
			foreach (var obj in m_MovingObjects)
			{
				obj.OnRemovedFromContainer();
				obj.Dispose();
			}
			m_MovingObjects.Clear();
		}

		public int NumPointsInside(IEnumerable<Vec2> points)
		{
			return points.Count(ContainsPoint);
		}

		public bool ContainsPoint(Vec2 point)
		{
			return MyCollision.SimpleConvexPolyContainsPoint(point, m_Points);
		}

		public Vec2[] Points
		{
			get { return m_Points; }
		}

		/// <summary>
		/// Adds the animals counted elsewhere to those already inside; e.g. 2 of the target type
		/// counted, 1 inside, target 3 gives 3 &gt;= 3, so true.
		/// </summary>
		public bool TargetMet(MovingObjectCounter count)
		{
			return count.GetCount(m_Target.AnimalType) + m_MovingObjects.Count >= m_Target.AnimalCount;
		}

		public Target Target
		{
			get { return m_Target; }
		}

		public static void ClearScene()
		{
			var node = GameObject.Find("Containers");
			if (node != null)
			{
				Object.DestroyImmediate(node);
			}
		}


		public bool IsTouched(Vec2 point)
		{
			return MyCollision.SimpleConvexPolyContainsPoint(point, m_TouchPoints);
		}

		/// <summary>
		/// Rewinding restarts the door clip from its start, then Idle is queued to play after it;
		/// while the doors are already open a touch does nothing.
		/// </summary>
		public void Touched()
		{
			if (!IsOpen)
			{
				m_Animation.Rewind("Open_Doors");
				m_Animation.Play("Open_Doors");
				m_Animation.PlayQueued("Idle");
			}
		}

		public bool IsOpen
		{
			get { return m_Animation["Open_Doors"].enabled; }
		}

		public void OnAppear()
		{
			m_Counter.OnAppear();
		}
	}
}
