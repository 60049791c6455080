using Box2DX.Common;

namespace Assets.Scripts.Level.Unity
{
    // makes and takes back the posts (with their struts) that fence lines are drawn with
    public interface IFenceModelCreator
    {
        PreAllocatedFencePost CreatePost(Vec2 postPosition, float yRotation, LevelEngine.FencePostTypeEnum postType);
        void RemovePost(PreAllocatedFencePost model);
    }
}
