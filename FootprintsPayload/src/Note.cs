/*
 * Holds a note with title, body and four attachment sequences: images, audios, videos and files.
 * Each sequence is edited by copying it to a List, changing that list and writing a new array
 * back, so the property ends up holding a fresh array. Attachments are matched by Guid id in every
 * add-or-update and delete method. Update takes content from another note while keeping this
 * note's id and creation time.
 */
using System;
using System.Collections.Generic; 
using System.Linq;

namespace Footprints.Payload
{
    public class Note
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
        public bool IsBackupNeeded { get; set; }

        public IEnumerable<NoteImage> Images { get; set; }
        public IEnumerable<NoteAudio> Audios { get; set; }
        public IEnumerable<NoteVideo> Videos { get; set; }
        public IEnumerable<NoteFile> Files { get; set; }

        public Note()
        {
            // Empty arrays let the attachment methods call ToList without checking for null.
            Id = Guid.NewGuid();
            DateCreated = DateTime.UtcNow;
            Images = new NoteImage[] { };
            Audios = new NoteAudio[] { };
            Videos = new NoteVideo[] { };
            Files = new NoteFile[] { };
        }

        /// <summary>
        /// DateUpdated is set to the current UTC time rather than copied, and the attachment
        /// sequences are taken by reference, so a null there makes later ToList calls throw
        /// ArgumentNullException.
        /// </summary>
        public void Update(Note other)
        {
            Title = other.Title;
            Body = other.Body;
            DateUpdated = DateTime.UtcNow;
            IsBackupNeeded = other.IsBackupNeeded;
            Images = other.Images;
            Audios = other.Audios;
            Videos = other.Videos;
            Files = other.Files;
        }

        /// <summary>
        /// For example, with images [A, B], passing an image with B's id gives [A, new B]; an
        /// unknown id is appended. The audio, video and file methods repeat this pattern.
        /// </summary>
        public void AddOrUpdateImage(NoteImage image)
        {
            var images = Images.ToList();
            var isUpdate = images.FindIndex(c => c.Id == image.Id);
            if(isUpdate >= 0)
            {
                images[isUpdate] = image;
            }else
            {
                images.Add(image);
            }
            Images = images.ToArray();
        }
        /// <summary>
        /// Removes every image with the id; an absent id leaves the contents unchanged but still
        /// stores a new array.
        /// </summary>
        public void DeleteImage(Guid imageId)
        {
            var images = Images.ToList();
            images.RemoveAll(c => c.Id == imageId);
            Images = images.ToArray();
        }

        public void AddOrUpdateAudio(NoteAudio audio)
        {
            var audios = Audios.ToList();
            var isUpdate = audios.FindIndex(c => c.Id == audio.Id);
            if (isUpdate >= 0)
            {
                audios[isUpdate] = audio;
            }
            else
            {
                audios.Add(audio);
            }
            Audios = audios.ToArray();
        }
        public void DeleteAudio(Guid audioId)
        {
            var audios = Audios.ToList();
            audios.RemoveAll(c => c.Id == audioId);
            Audios = audios.ToArray();
        }

        public void AddOrUpdateVideo(NoteVideo video)
        {
            var videos = Videos.ToList();
            var isUpdate = videos.FindIndex(c => c.Id == video.Id);
            if (isUpdate >= 0)
            {
                videos[isUpdate] = video;
            }
            else
            {
                videos.Add(video);
            }
            Videos = videos.ToArray();
        }
        public void DeleteVideo(Guid videoId)
        {
            var videos = Videos.ToList();
            videos.RemoveAll(c => c.Id == videoId);
            Videos = videos.ToArray();
        }

        public void AddOrUpdateFile(NoteFile file)
        {
            var files = Files.ToList();
            var isUpdate = files.FindIndex(c => c.Id == file.Id);
            if (isUpdate >= 0)
            {
                files[isUpdate] = file;
            }
            else
            {
                files.Add(file);
            }
            Files = files.ToArray();
        }
        public void DeleteFile(Guid fileId)
        {
            var files = Files.ToList();
            files.RemoveAll(c => c.Id == fileId);
            Files = files.ToArray();
        }

    }
}
