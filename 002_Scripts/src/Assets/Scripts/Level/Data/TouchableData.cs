/*
 * Base for touchable level items, whose stream holds a type byte, the prefab data, then the fields
 * a subclass writes through SerialiseConcrete. Serialise writes all three parts, but reading is
 * split: Deserialise consumes the type byte and picks a subclass. That subclass's constructor lets
 * this base read the prefab data before reading its own fields.
 */
using Assets.Scripts.Level.Data.Touchables;
using Assets.Scripts.Level.Game.TouchableTypes;
using Assets.Scripts.Level.Types;
using System;
using System.IO;

namespace Assets.Scripts.Level.Data
{
	public abstract class TouchableData
	{
		protected TouchableData(TouchableTypeEnum type, PrefabData prefabData)
		{
			m_Type = type;
			m_PrefabData = prefabData;
		}

		protected TouchableData(TouchableTypeEnum type, BinaryReader br)
		{
			m_Type = type;

			//[8] Prefab Data
			m_PrefabData = new PrefabData(br);
		}

		public TouchableTypeEnum Type
		{
			get { return m_Type; }
		}

		protected PrefabData PrefabData
		{
			get { return m_PrefabData; }
		}

		public void Serialise(BinaryWriter bw)
		{
			//0000 0000    Type
			bw.Write((byte)m_Type);

			//[8] Prefab Data
			m_PrefabData.Serialise(bw);

			//[9] Concrete Data
			SerialiseConcrete(bw);
		}

		protected abstract void SerialiseConcrete(BinaryWriter bw);

		/// <summary>
		/// Jump is the only handled type; any other byte throws ArgumentOutOfRangeException.
		/// </summary>
		public static TouchableData Deserialise(BinaryReader br)
		{
			//0000 0000    Type
			var type = (TouchableTypeEnum)br.ReadByte();
			switch (type)
			{
				case TouchableTypeEnum.Jump:
					return new JumpData(br);
			}
			throw new ArgumentOutOfRangeException();
		}

		protected abstract Touchable CreateConcrete();

		public Touchable Create()
		{
			return CreateConcrete();
		}

		public enum TouchableTypeEnum : byte
		{
			Jump
		}
		private readonly TouchableTypeEnum m_Type;
		private readonly PrefabData m_PrefabData;
	}
}
