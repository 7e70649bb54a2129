// Stand-in for spine-unity's skeleton component interfaces (plain).
namespace Spine.Unity
{
    public delegate void UpdateBonesDelegate(ISkeletonAnimation animated);

    public interface ISkeletonComponent
    {
        Skeleton Skeleton { get; }
    }

    public interface ISkeletonAnimation : ISkeletonComponent
    {
        event UpdateBonesDelegate UpdateWorld;
    }
}
