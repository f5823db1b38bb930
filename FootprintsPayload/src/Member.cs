/*
 * Maps a project member between the REST User and MemberItem shapes, adding coordinator status,
 * organization and project summaries to the base Person fields.
 */
using System;
using Footprints.Payload;
using Newtonsoft.Json;
using System.Collections.Generic;
using Footprints.Payload.REST;

namespace Footprints.Payload
{
    public class Member : Person
    {
        public int UserId { get; set; }
        public bool IsCoordinator { get; set; }
        public int OrganizationId { get; set; }
        public string Phone { get; set; }
        public string OrganizationName { get; set; }
        public List<Footprints.Payload.REST.ProjectSummary> Projects { get; set; }

        public Member()
        {
            Projects = new List<ProjectSummary>();
        }

        /// <summary>
        /// Builds from a REST user with a new Guid id; organization id and name stay at 0 and null
        /// when the user has no organization, and Projects refers to the user's own list.
        /// </summary>
        public Member(Footprints.Payload.REST.User usr)
        {
            Id = Guid.NewGuid();
            
            FirstName = usr.FirstName;
            LastName = usr.LastName;
            Email = usr.Email;
            Phone = usr.PhoneNumber;
            UserId = usr.Id;
            if(usr.Organization != null)
            {
                OrganizationId = usr.Organization.Id;
                OrganizationName = usr.Organization.Name;
            }
            Projects = usr.Projects;

        }

        /// <summary>
        /// Phone and organization are left untouched; UserId is set from other.Id and then
        /// overwritten by other.UserId, so the latter is what remains.
        /// </summary>
        public void Update(MemberItem other)
        {
            FirstName = other.FirstName;
            LastName = other.LastName;
            Email = other.Email;
            UserId = other.Id;

            IsCoordinator = other.IsCoordinator;
            UserId = other.UserId;
            Projects = other.Projects;
        }

        /// <summary>
        /// Phone and organization are not carried into the MemberItem.
        /// </summary>
        public MemberItem ToREST()
        {
            return new MemberItem()
            {
                Email = Email,
                FirstName = FirstName,
                LastName = LastName,
                IsCoordinator = IsCoordinator,
                UserId = UserId, 
                Projects = Projects
            };
        }

        /// <summary>
        /// Always creates an Organization, so a member built without one yields an Organization
        /// with Id 0 and a null Name.
        /// </summary>
        public User ToUser()
        {
            return new User()
            {
                Id = UserId,
                FirstName = FirstName,
                LastName = LastName,
                Email = Email,
                PhoneNumber = Phone,
                Organization = new Organization() { Id = OrganizationId, Name = OrganizationName },
                Projects = Projects
            };
        }

    }
}
