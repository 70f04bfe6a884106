namespace fmWPFBase.Interfaces
{
    /// <summary>An object that releases its subscriptions and resources when destroyed.</summary>
    public interface IDestroyable
    {
        void Destroy();
    }
}
