/*
 * Media kinds spaced by tens, from Image = 10 to Text = 50.
 */
namespace Footprints.Payload.REST
{
    public enum MediaType
    {
        Image = 10,
        Video = 20,
        Audio = 30,
        File = 40,
        Text = 50
    }
}
