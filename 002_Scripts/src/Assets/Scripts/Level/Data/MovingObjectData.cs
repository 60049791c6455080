/*
 * Holds one moving object's type, position and velocity. Serialise and the BinaryReader
 * constructor handle them in the same order: a type byte followed by two vectors.
 */
using System.IO;
using Box2DX.Common;

namespace Assets.Scripts.Level.Data
{
	public class MovingObjectData
	{
		private readonly MovingObjectTypeEnum m_MovingObjectType;
		private readonly Vec2 m_Position;
		private readonly Vec2 m_Velocity;

		public MovingObjectData(
			MovingObjectTypeEnum movingObjectType, Vec2 position, Vec2 velocity)
		{
			m_MovingObjectType = movingObjectType;
			m_Position = position;
			m_Velocity = velocity;
		}

		public MovingObjectData(BinaryReader br)
		{
			// The enum is stored as one byte, so its values must fit in 0 to 255 to survive the
			// round trip.
			m_MovingObjectType = (MovingObjectTypeEnum)br.ReadByte();
			m_Position = new Vec2(br);
			m_Velocity = new Vec2(br);
		}

		public MovingObjectTypeEnum MovingObjectType
		{
			get { return m_MovingObjectType; }
		}

		public Vec2 Position
		{
			get { return m_Position; }
		}

		public Vec2 Velocity
		{
			get { return m_Velocity; }
		}

		public void Serialise(BinaryWriter bw)
		{
			bw.Write((byte)m_MovingObjectType);
			m_Position.Serialise(bw);
			m_Velocity.Serialise(bw);
		}
	}
}
