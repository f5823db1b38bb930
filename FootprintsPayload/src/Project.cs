/*
 * Holds a project with its surveys, members and media. The add-or-update methods copy a sequence
 * to a List, merge by key and write back a new array; the delete methods do the same with
 * RemoveAll. Update takes content from another project but keeps the current media when the
 * incoming list is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Footprints.Payload;
using Newtonsoft.Json;


namespace Footprints.Payload
{
    public class Project
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public IEnumerable<SurveyVersionMeta> Surveys { get; set; }
        public IEnumerable<Member> Members { get; set; }
        public IEnumerable<REST.ProjectMedia> MediaList { get; set; }

        public Member ProjectCreator { get; set; }
        public DateTime DateCreated { get; set; }

        public ProjectMeta GetProjectMeta()
        {
            return new ProjectMeta() { Id= Id, Name = Name};
        }

        public Project()
        {
            // Empty sequences rather than null, so the delete methods, which do not check for
            // null, can call ToList on a new project.
            Id = Guid.NewGuid();
            DateCreated = DateTime.UtcNow;
            Surveys = new SurveyVersionMeta[] { };
            Members = new Member[] {  };
            MediaList = new REST.ProjectMedia[] { };
        }

        /// <summary>
        /// Id and DateCreated are kept; Surveys, Members and ProjectCreator are replaced as given,
        /// even when null.
        /// </summary>
        public void Update(Project other)
        {
           
            Name = other.Name;
            Description = other.Description;
            Surveys = other.Surveys;
            Members = other.Members;
            ProjectCreator = other.ProjectCreator;
            // A null or empty incoming media list keeps the current one, and a null current list
            // becomes empty.
            if (other.MediaList != null && other.MediaList.Any())
                MediaList = other.MediaList;
            else
            {
                if (MediaList == null)
                    MediaList = new REST.ProjectMedia[] { };
            }
        }

        public void AddOrUpdateSurvey(SurveyVersionMeta survey)
        {
            if (Surveys == null)
                Surveys = new SurveyVersionMeta[] { };

            var surveys = Surveys.ToList();

            // A survey entry is keyed by its SurveyId and VersionId pair, so two versions of one
            // survey are stored separately; a match is merged through SurveyVersionMeta.Update.
            var s = surveys.FirstOrDefault(c => (c.SurveyId == survey.SurveyId && c.VersionId == survey.VersionId));
            if(s == null)
            {
                surveys.Add(survey);
            }else
            {
                s.Update(survey);
            }
            
            Surveys = surveys.ToArray();
        }

        public void AddOrUpdateMember(Member member)
        {
            if (Members == null)
                Members = new Member[] { };

            var members = Members.ToList();

            // Matching is on Id; an existing member gets only email, names and coordinator flag,
            // leaving phone, user id, organization and projects as they were.
            var s = members.FirstOrDefault(c => (c.Id == member.Id));
            if (s == null)
            {
                members.Add(member);
            }
            else
            {
                s.Email = member.Email;
                s.FirstName = member.FirstName;
                s.LastName = member.LastName;
                s.IsCoordinator = member.IsCoordinator;
            }

            Members = members.ToArray();
        }

        public void AddOrUpdateMedia(REST.ProjectMedia media)
        {
            if (MediaList == null)
                MediaList = new REST.ProjectMedia[] { };

            var medias = MediaList.ToList();

            // An existing media item matched by Id has eight fields overwritten in place, while
            // its Id stays.
            var s = medias.FirstOrDefault(c => (c.Id == media.Id));
            if (s == null)
            {
                medias.Add(media);
            }
            else
            {
                s.Name = media.Name;
                s.Description = media.Description;
                s.FileName = media.FileName;
                s.Content = media.Content;
                s.IsSubmitted = media.IsSubmitted;
                s.Path = media.Path;
                s.TypeId = media.TypeId;
                s.Type = media.Type;
            }

            MediaList = medias.ToArray();
        }

        public void DeleteMember(Guid id)
        {
           
            // Unlike the merge methods there is no null check here, so a null Members makes ToList
            // throw.
            var members = Members.ToList();
            members.RemoveAll(c => c.Id == id);
            Members = members.ToArray();
        }
        public void DeleteMedia(Guid id)
        {

            var medias = MediaList.ToList();
            medias.RemoveAll(c => c.Id == id);
            MediaList = medias.ToArray();
        }
    }
}
