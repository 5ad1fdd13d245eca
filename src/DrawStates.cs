namespace SpiroSaver
{
    //What the saver's timer is doing now
    enum DrawStates
    {
        Invalid,
        SpinSpiro,
        FadeOutGears,
        FadeInGears,
        FadeOutSpiros
    }
}
