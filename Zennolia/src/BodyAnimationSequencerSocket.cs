/// <summary>
/// A socket on the object that carries the body's animation sequencer.
/// </summary>
public class BodyAnimationSequencerSocket : Socket
{
}
