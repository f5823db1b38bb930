/*
 * Image attachment for a note, with only the inherited attachment fields.
 */
namespace Footprints.Payload
{
    public class NoteImage : NoteAttachment
    {

    }
}
