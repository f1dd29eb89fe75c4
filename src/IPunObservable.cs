/// <summary>
/// Lets a component serialize its state through a PhotonStream, given the message's
/// PhotonMessageInfo.
/// </summary>
public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
