namespace DraraRel.Configuration.Options
{
    using System;
    using System.Collections.Generic;
    using DraraRel.Configuration.Interfaces;

    /// <summary>
    /// This is a dynamically changed configuration model. This getting re-saved whenever the agent
    /// status is changed (e.g. during a registration to SELLALIX Client API).
    /// </summary>
    public class SellalixRegistrationOptions : ISellalixCommonOption
    {
        /// <summary>
        /// Because this section is rewritten at runtime, renaming the key or a property changes the
        /// persisted shape.
        /// </summary>
        public static string ConfigurationKey { get => "Registration"; }

        public string SiteKey { get; set; } = default!;

        /// <summary>
        /// Null until a value is assigned, for example by registration.
        /// </summary>
        public Guid? ClientId { get; set; }

        public string? CustomHostname { get; set; }

        /// <summary>
        /// Null until a value is assigned.
        /// </summary>
        public long? SiteId { get; set; }

        public IReadOnlyCollection<string> CustomTags { get; set; } = [];

        /// <summary>
        /// Defaults to false when the section has no saved value.
        /// </summary>
        public bool IsRegistered { get; set; }

        public string DeviceId { get; set; } = default!;
    }
}
