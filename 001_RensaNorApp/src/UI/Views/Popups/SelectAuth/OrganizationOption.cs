using System;

namespace RensaNor.App.UI.Views.Popups.SelectAuth
{
    /// <summary>
    /// One organization row in the select popup; a partner row carries the partner's id.
    /// </summary>
    public class OrganizationOption
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ImageUrl { get; set; }
        public Guid? PartnerId { get; set; }
        public bool IsOnBehalfOf => PartnerId.HasValue;
    }
}
