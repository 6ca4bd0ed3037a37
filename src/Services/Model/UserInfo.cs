/*
 * Plain user profile data. UserInfo is the full record, and UserInfoPropeties holds an avatar
 * image URL. UserInfoEdit carries the editable subset and refers to a location and an avatar
 * resource by optional id.
 */
using System.Collections.Generic;
using System;

namespace Ralvitra.Services.Model
{
    public class UserInfo
    {
        public int Id {get;set;}
        public string ShortUrl { get; set; }
        public UserStatus Status {get;set;}
        public DateTime CreationDate {get;set;}
        /// <summary>
        /// Nullable, so a user may have no recorded last activity.
        /// </summary>
        public DateTime? LastActivityDate {get;set;}
        /// <summary>
        /// Keyed by provider, so each login provider maps to at most one string.
        /// </summary>
        public Dictionary<LoginProvider, string> Logins {get;set;}
        public string [] Roles {get;set;}
        public string Email {get;set;}
        public string DisplayName {get;set;}
        public string AlternativeDisplayName { get; set; }
        public string About { get; set; }
		public UserInfoPropeties Properties { get; set; }
        public string[] LanguageSharedIds { get; set; }
        public double PlayedTimeHours { get; set; }

        public CityLocation City {get;set;}
    }

	public sealed class UserInfoPropeties
	{
		public string AvatarImageUrl { get; set; }
	}

    public sealed class UserInfoEdit
    {
        public int UserId {get;set;}
        public string Email {get;set;}
        public string DisplayName {get;set;}
        public string AboutMe { get; set; }
        public string[] LanguagesSharedIds { get; set; }
        /// <summary>
        /// Both ids are nullable, so an edit can leave either one unset.
        /// </summary>
        public int? LocationId { get; set; }
        public int? AvatarResourceId { get; set; }
    }
}
