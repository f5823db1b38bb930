/*
 * Holds the identity fields shared by people: a Guid id, first and last name, and email.
 */
using System;
using Footprints.Payload;
using Newtonsoft.Json;

namespace Footprints.Payload
{
    public class Person
    {
        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }

    }
}
