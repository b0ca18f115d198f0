// Stand-in for DOTween (DG.Tweening, tweening library, not on this machine): the plugin option types named by
// the tween types.
namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions
    {
    }

    public struct FloatOptions : IPlugOptions
    {
    }

    public struct VectorOptions : IPlugOptions
    {
    }

    public struct QuaternionOptions : IPlugOptions
    {
    }

    public struct ColorOptions : IPlugOptions
    {
    }
}
