/*
 * Numbers note content kinds: Text, Audio, Image, Video as 0 to 3.
 */
namespace Footprints.Payload
{
   public enum NoteType
    {
       Text = 0 ,
       Audio = 1,
       Image = 2,
       Video = 3
    }
}
