/*
 * Jump touchable data that stores start and end points, a start radius and an animation name after
 * the base prefab data. It builds the in-game Jump object from them.
 */
using Assets.Scripts.Level.Game.TouchableTypes;
using Assets.Scripts.Level.Types;
using Box2DX.Common;
using System.IO;
using UnityEngine;

namespace Assets.Scripts.Level.Data.Touchables
{
	public class JumpData : TouchableData
	{
		public JumpData(Vec2 start, Vec2 end, float startRadius, PrefabData prefabData, string animationName)
			: base(TouchableTypeEnum.Jump, prefabData)
		{
			m_Start = start;
			m_End = end;
			m_StartRadius = startRadius;
			m_AnimationName = animationName;
		}

		public JumpData(BinaryReader br)
			: base(TouchableTypeEnum.Jump, br)
		{
			m_Start = new Vec2(br);
			m_End = new Vec2(br);
			m_StartRadius = br.ReadSingle();
			// ReadString pairs with BinaryWriter.Write(string), which prefixes the string with its
			// length.
			m_AnimationName = br.ReadString();
		}

		protected override void SerialiseConcrete(BinaryWriter bw)
		{
			//1 : Start
			m_Start.Serialise(bw);
			//2 : End
			m_End.Serialise(bw);
			//3 : Start Radius
			bw.Write(m_StartRadius);
			//4 : Animation Name
			bw.Write(m_AnimationName);
		}

		/// <summary>
		/// Instantiates the prefab through the shared PrefabData and destroys its 'Points' child
		/// object. It then passes the instance and stored values to the Jump constructor.
		/// </summary>
		protected override Touchable CreateConcrete()
		{
			var jump = PrefabData.CreateInstance("Touchables", true);
			Object.Destroy(jump.GetChildObjectByName("Points"));

			return new Jump(jump, m_Start, m_End, m_StartRadius, m_AnimationName);
		}

		private readonly Vec2 m_Start;
		private readonly Vec2 m_End;
		private readonly float m_StartRadius;
		private readonly string m_AnimationName;
	}
}
