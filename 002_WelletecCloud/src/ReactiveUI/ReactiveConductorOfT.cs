namespace ReactiveUI
{
    /// <summary>
    /// Typed form of <see cref="ReactiveConductor"/>; its children are ReactiveScreens of type T.
    /// </summary>
    public class ReactiveConductor<T> : ReactiveConductor
        where T : ReactiveScreen
    {
    }
}
