/*
 * Extends User with a numeric user id and a coordinator flag. ToInternal converts the item into an
 * internal Member record, and the nested enum and Reply carry the outcome of a member update.
 */
namespace Footprints.Payload.REST
{
    using System.Collections.Generic;
    using System;

    public class MemberItem : User
    {
        public enum UpdateMembersResult
        {
            OK,
            ProjectNotFound,
            Error
        }
        public int UserId { get; set; }
        public bool IsCoordinator { get; set; }

        /// <summary>
        /// Writes this item's email, names, coordinator flag and UserId onto member. When member is
        /// null it first creates one with a new random Guid. It sets no other Member fields and
        /// returns the same instance it filled.
        /// </summary>
        public Member ToInternal(Member member)
        {
            if (member == null) 
                member = new Member { Id = Guid.NewGuid() };            

            member.Email = Email;
            member.FirstName = FirstName;
            member.LastName = LastName;
            member.IsCoordinator = IsCoordinator;
            member.UserId = UserId;

            return member;
        }

        public class Reply : Response
        {
            public UpdateMembersResult Status { get; set; }
            public string Message { get; set; }
            public List<MemberItem> Members { get; set; }
        }
    }
}
