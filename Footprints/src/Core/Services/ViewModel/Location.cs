/*
 * Defines a Realm-stored location and an in-memory country list. A Location can be copied into a
 * new standalone instance. CountryCollection keeps countries keyed by code, merges repeat entries
 * instead of adding duplicates, and carries a creation time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;

namespace Footprints.Core.Services.ViewModel
{
    [Preserve(AllMembers = true)]
    public class Location : RealmObject
    {
        [PrimaryKey]
        public int Id { get; set; }

        [Indexed]
        public string Name { get; set; }

        public float Latitude { get; set; }
        public float Longitude { get; set; }

        [Indexed]
        public string CountryCode { get; set; }

        public bool IsCountry { get; set; }

        /// <summary>
        /// Builds a new Location with the same field values, created outside Realm so it can be
        /// used or changed apart from the stored object.
        /// </summary>
        public Location CopyObject()
        {
            Location location = new Location
            {
                Id = Id,
                Name = Name,
                Latitude = Latitude,
                Longitude = Longitude,
                CountryCode = CountryCode,
                IsCountry = IsCountry
            };

            return location;

        }
    }
		
	public class MenaCountry
	{
        public MenaCountry (string code, string name)
        {
            Code = code;
            Name = name;
        }

        public string Code
		{
			get;
			set;
		}
		public string Name
		{
			get;
			set;
		}
		public int LocationCount
		{
			get;
			set;
		}
		public bool IsAvailable
		{
			get;
			set;
		}

		/// <summary>
		/// Copies only the count and availability from other; code and name stay as they were.
		/// </summary>
		public void Update (MenaCountry other)
        {
			LocationCount = other.LocationCount;
			IsAvailable = other.IsAvailable;

        }
    }

	public class CountryCollection
	{
		public List<MenaCountry> Countries { get; set; }
		public CountryCollection ()
		{
			Countries = new List<MenaCountry>();
		}

		/// <summary>
		/// Matches by Code. For example, adding a country whose code is already present updates
		/// that entry's count and availability and leaves the list length unchanged.
		/// </summary>
		public void AddOrUpdate (MenaCountry country)
		{
			var existing = Countries.FirstOrDefault(x => x.Code == country.Code);
			if (existing != null)
            {
				existing.Update(country);
            }
            else
            {
				Countries.Add(country);
            }
		}

		/// <summary>
		/// Returns the removed country, or null when no entry has that code.
		/// </summary>
		public MenaCountry Delete (string countryCode)
		{
			var existing = Countries.FirstOrDefault(x => x.Code == countryCode);
			if (existing != null)
			{
				Countries.Remove(existing);
            }
            return existing;

		}

        public DateTime DateCreated { get; set; }
    }
}
