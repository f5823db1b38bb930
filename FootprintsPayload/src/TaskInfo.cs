/*
 * Keeps a local list of tasks and converts each one to and from the REST TaskItem.
 * TaskInfoCollection finds tasks by Id to add, update or delete them. TaskInfo.Update(TaskInfo)
 * merges another local copy, Update(TaskItem) applies a REST item in which null fields mean leave
 * as is, and ToREST builds the outgoing item. Image and video changes always store a new sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Footprints.Payload.REST;

namespace Footprints.Payload
{
    public class TaskInfoCollection
    {
        public List<TaskInfo> Tasks { get; set; }

        public TaskInfoCollection()
        {
            this.Tasks = new List<TaskInfo>();
        }

        /// <summary>
        /// A match by Id is updated in place, so the passed object is stored only when its Id is
        /// new.
        /// </summary>
        public void AddOrUpdate(TaskInfo task)
        {
            var item = this.Tasks.FirstOrDefault(x => x.Id == task.Id);
            if (item != null)
            {
                item.Update(task);
                return;
            }
            Tasks.Add(task);
        }

        /// <summary>
        /// Removes the first task with this Id and returns it, or returns null when none matches.
        /// </summary>
        public TaskInfo Delete(Guid taskId)
        {
            var item = Tasks.FirstOrDefault(x => x.Id == taskId);
            if (item != null)
            {
                Tasks.Remove(item);
            }
            return item;
        }

        public DateTime DateCreated { get; set; }
    }

    public class TaskInfo
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public TaskStatus Status { get; set; }
        public ProjectMeta Project { get; set; }
        public Member DelegatedTo { get; set; }
        /// <summary>
        /// Derived each time from DelegatedTo, so clearing DelegatedTo undelegates the task.
        /// </summary>
        public bool IsDelegated { get { return this.DelegatedTo != null; } }
        public DateTime DueDate { get; set; }
        public string Tag { get; set; }
        public IEnumerable<Image> Images { get; set; }
        public IEnumerable<Video> Videos { get; set; }
        public DateTime? LastServerUpdate { get; set; }
        public DateTime LastUpdated { get; set; }
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Every new instance gets a random Id and the current UTC time. Images and Videos start
        /// empty so the add and delete methods can enumerate them.
        /// </summary>
        public TaskInfo()
        {
            this.Id = Guid.NewGuid();
            this.DateCreated = DateTime.UtcNow;
            this.Images = new Image[] { };
            this.Videos = new Video[] { };
        }

        /// <summary>
        /// DelegatedTo is copied even when null, which undelegates the task. Project, Tag, Images
        /// and Videos are only replaced when non-null.
        /// </summary>
        public void Update(TaskInfo other)
        {
            this.Title = other.Title;
            this.Description = other.Description;
            this.Status = other.Status;
            this.DelegatedTo = other.DelegatedTo;
            this.DueDate = other.DueDate;
            if (other.Tag != null)
                this.Tag = other.Tag;
            if (other.Project != null)
                this.Project = other.Project;
            if (other.Images != null)
            {
                this.Images = other.Images;
            }
            if (other.Videos != null)
            {
                this.Videos = other.Videos;
            }

            this.LastServerUpdate = other.LastServerUpdate;
            this.LastUpdated = other.LastUpdated;
        }

        /// <summary>
        /// Null fields leave the current value alone; Id applies only when non-empty, and Project
        /// only when its Id is non-empty. DelegatedTo is created on first use and then updated, and
        /// is never cleared here. Tag, images, videos and timestamps are untouched.
        /// </summary>
        public void Update(TaskItem other)
        {
            if (other.Title != null) this.Title = other.Title;
            if (other.Description != null) this.Description = other.Description;
            if (other.Status != null) this.Status = other.Status;

            if (other.Id != Guid.Empty)
            {
                this.Id = other.Id;
            }
            if (other.Project != null && other.Project.Id != Guid.Empty)
                this.Project = new ProjectMeta() { Id = other.Project.Id, Name = other.Project.Name };

            if (other.DueDate != null) this.DueDate = other.DueDate.Value;

            if (other.DelegatedTo != null)
            {
                if (this.DelegatedTo == null)
                {
                    this.DelegatedTo = new Member(other.DelegatedTo);
                }
                this.DelegatedTo.Update(other.DelegatedTo);
            }
        }

        /// <summary>
        /// IssuedDate is filled from DateCreated. Images, videos and timestamps are not sent.
        /// </summary>
        public TaskItem ToREST()
        {
            var dto = new TaskItem
            {
                Id = Id,
                Title = Title,
                Description = Description,
                DueDate = DueDate,
                Tag = Tag,
                Status = Status,
                IssuedDate = DateCreated,
            };
            if (DelegatedTo != null)
                dto.DelegatedTo = this.DelegatedTo.ToREST();
            if (this.Project != null)
                dto.Project = new ProjectItem() { Id = this.Project.Id, Name = this.Project.Name };

            return dto;
        }

        /// <summary>
        /// Images must not be null. A match by Id is updated in place, and the sequence is rebuilt
        /// as an array either way.
        /// </summary>
        public void AddOrUpdateImage(Image image)
        {
            var images = Images.ToList();
            var existing = Images.FirstOrDefault(c => c.Id == image.Id);
            if (existing != null)
            {
                existing.Update(image);
            }
            else
            {
                images.Add(image);
            }
            Images = images.ToArray();
        }

        /// <summary>
        /// Removes every image with this Id; with no match the content stays the same but becomes a
        /// new List.
        /// </summary>
        public void DeleteImage(Guid imageId)
        {
            var list = Images.ToList();
            list.RemoveAll(c => c.Id == imageId);

            this.Images = list;
        }

        /// <summary>
        /// Same rules as AddOrUpdateImage, applied to Videos.
        /// </summary>
        public void AddOrUpdateVideo(Video video)
        {
            var videos = Videos.ToList();
            var existing = Videos.FirstOrDefault(c => c.Id == video.Id);
            if (existing != null)
            {
                existing.Update(video);
            }
            else
            {
                videos.Add(video);
            }
            Videos = videos.ToArray();

        }

        /// <summary>
        /// Removes every video with this Id and stores the result as a List.
        /// </summary>
        public void DeleteVideo(Guid videoId)
        {
            var list = this.Videos.ToList();
            list.RemoveAll(c => c.Id == videoId);

            this.Videos = list;
        }
    }

    public class TaskStatus
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
    }
}
