namespace Glsdkcth
{
    /// <summary>
    /// Run state of one closing step (LabelAction.State, the result of KetSyvario.Ket_syvario).
    /// Written from its callers: no part of the tree declares it.
    /// </summary>
    public enum ActionStates
    {
        None,
        Success,
        Fail
    }
}
