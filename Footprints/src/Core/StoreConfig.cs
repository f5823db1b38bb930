/*
 * Central table of store names, cache keys and lifetimes. StoreInfo holds a key string and a
 * TimeSpan for each stored item. Each CacheConfig property pairs one key with its expiration in a
 * newly built config on every read. Services such as Sensors and the registries take one of these
 * configs and use its Key and Expiration for all their cache reads and writes. Two configs sharing
 * a key would read and overwrite the same cache entry.
 */
using System;

namespace Footprints.Core
{
    public class StoreConfig
    {
        /// <summary>
        /// The four-argument TimeSpan constructor takes days, hours, minutes and seconds. The
        /// three-argument one takes hours, minutes and seconds.
        /// </summary>
        public class StoreInfo
        {
            /// <summary>
            /// 10000 days is roughly 27 years, so in effect such an entry stays until it is
            /// overwritten or removed.
            /// </summary>
            public readonly TimeSpan SurveyRegistryExpiration = new TimeSpan (10000, 0, 0, 0);
            public readonly TimeSpan LocalPasswordExpiration = new TimeSpan (30, 0, 0, 0);
            /// <summary>
            /// Three arguments give 0 hours, 10 minutes and 0 seconds, so a cached GPS fix expires
            /// ten minutes after it is stored.
            /// </summary>
            public readonly TimeSpan GpsSensorDataExpiration = new TimeSpan (0, 10, 0);
            /// <summary>
            /// Three arguments make this 10000 hours, about 417 days, unlike the 10000-day entries
            /// around it.
            /// </summary>
            public readonly TimeSpan ConditionHasSignedConsentExpiration = new TimeSpan (10000, 0, 0);
            public readonly TimeSpan ProjectRegistryExpiration = new TimeSpan (10000, 0, 0, 0);
            public readonly TimeSpan AnswerRegistryExpiration = new TimeSpan (10000, 0, 0, 0);
            public readonly TimeSpan TaskRegistryExpiration = new TimeSpan (10000, 0, 0, 0);
            public readonly TimeSpan NodeRegistryExpiration = new TimeSpan (10000, 0, 0, 0);
            public readonly TimeSpan PendingActionRegistryExpiration = new TimeSpan (100, 0, 0, 0);
            public readonly TimeSpan LookupRegistryExpiration = new TimeSpan (30, 0, 0, 0);
            public readonly TimeSpan LocationRegistryExpiration = new TimeSpan (30, 0, 0, 0);
            public readonly TimeSpan UserRegistryExpiration = new TimeSpan (30, 0, 0, 0);
            public readonly TimeSpan CommunityRegistryExpiration = new TimeSpan (30, 0, 0, 0);
            public readonly TimeSpan ActiveUsersRegistryExpiration = new TimeSpan (30, 0, 0, 0);
            public readonly TimeSpan CountryRegistryExpiration = new TimeSpan (10000, 0, 0, 0);
            public readonly TimeSpan QuestionBankRegistryExpiration = new TimeSpan (10000, 0, 0, 0);
            public readonly TimeSpan ErrorRegistryExpiration = new TimeSpan (60, 0, 0, 0);

            /// <summary>
            /// The key alone selects a cache entry, so each value must stay unique within a store.
            /// Changing a value leaves data stored under the old key unreachable through these
            /// configs.
            /// </summary>
            public readonly string LocalPassword = "LocalPassword";
            public readonly string SurveyRegistry = "SurveyRegistry";
            public readonly string AnswerRegistery = "AnswerRegistry";
            public readonly string GpsSensorData = "GpsSensorData";
            public readonly string ConditionHasSignedConsent = "ConditionHasSignedConsent";
            public readonly string ProjectRegistry = "ProjectRegistry";
            public readonly string TaskRegistry = "TaskRegistry";
            public readonly string NodeRegistry = "NodeRegistry";
            public readonly string PendingActionRegistry = "PendingActionRegistry";
            public readonly string LookupRegistry = "LookupRegistry";
            public readonly string LocationRegistry = "LocationRegistry";
            public readonly string UserRegistry = "UserRegistry";
            public readonly string CommunityRegistry = "CommunityRegistry";
            public readonly string ActiveUsersRegistry = "ActiveUsersRegistry";
            public readonly string CountryRegistry = "CountryRegistry";
            public readonly string QuestionBankRegistry = "QuestionBankRegistry";
            public readonly string ErrorRegistry = "ErrorRegistry";
        }

        /// <summary>
        /// Names for an encrypted and a plain store. Nothing in this class decides which store a
        /// given config is used with.
        /// </summary>
        public readonly string EncryptedStoreName = "MigrantFootprintEncryptedCache";
        public readonly string PlainStoreName = "MigrantFootprintCache";
        /// <summary>
        /// Created once per StoreConfig; every property below reads its key and expiration from
        /// this instance.
        /// </summary>
        public readonly StoreInfo Store = new StoreInfo ();

        /// <summary>
        /// Like every property below, this builds its config afresh on each read rather than
        /// returning a stored one.
        /// </summary>
        public CacheConfig SurveyRegistry {
            get {
                return new CacheConfig {
                    Key = Store.SurveyRegistry,
                    Expiration = Store.SurveyRegistryExpiration
                };
            }
        }

        public CacheConfig LocalPassword {
            get {
                return new CacheConfig {
                    Key = Store.LocalPassword,
                    Expiration = Store.LocalPasswordExpiration
                };
            }
        }

        /// <summary>
        /// Pairs the GpsSensorData key with the ten-minute expiration, so a fix read back from the
        /// cache is at most ten minutes old.
        /// </summary>
        public CacheConfig GpsSensor {
            get {
                return new CacheConfig {
                    Key = Store.GpsSensorData,
                    Expiration = Store.GpsSensorDataExpiration
                };
            }
        }

        public CacheConfig ConditionHasSignedConsent {
            get {
                return new CacheConfig {
                    Key = Store.ConditionHasSignedConsent,
                    Expiration = Store.ConditionHasSignedConsentExpiration
                };
            }
        }

        public CacheConfig ProjectRegistry {
            get {
                return new CacheConfig {
                    Key = Store.ProjectRegistry,
                    Expiration = Store.ProjectRegistryExpiration
                };
            }
        }

        /// <summary>
        /// Reads its key from the field named AnswerRegistery, whose value is AnswerRegistry.
        /// </summary>
        public CacheConfig AnswerRegistry {
            get {
                return new CacheConfig {
                    Key = Store.AnswerRegistery,
                    Expiration = Store.AnswerRegistryExpiration
                };
            }
        }

        /// <summary>
        /// Named NoteRegistry but built from the NodeRegistry key and expiration. Callers reach
        /// that entry through this property name.
        /// </summary>
        public CacheConfig NoteRegistry {
            get {
                return new CacheConfig {
                    Key = Store.NodeRegistry,
                    Expiration = Store.NodeRegistryExpiration
                };
            }
        }

        public CacheConfig TaskRegistry {
            get {
                return new CacheConfig {
                    Key = Store.TaskRegistry,
                    Expiration = Store.TaskRegistryExpiration
                };
            }
        }

        public CacheConfig PendingActionRegistry {
            get {
                return new CacheConfig {
                    Key = Store.PendingActionRegistry,
                    Expiration = Store.PendingActionRegistryExpiration
                };
            }
        }

        public CacheConfig LookupRegistry {
            get {
                return new CacheConfig {
                    Key = Store.LookupRegistry,
                    Expiration = Store.LookupRegistryExpiration
                };
            }
        }

        public CacheConfig UserRegistry {
            get {
                return new CacheConfig {
                    Key = Store.UserRegistry,
                    Expiration = Store.UserRegistryExpiration
                };
            }
        }

        /// <summary>
        /// 30-day lifetime. After that, a read of this key finds nothing until the collection is
        /// stored again.
        /// </summary>
        public CacheConfig CommunityRegistry {
            get {
                return new CacheConfig {
                    Key = Store.CommunityRegistry,
                    Expiration = Store.CommunityRegistryExpiration
                };
            }
        }

        public CacheConfig ActiveUsersRegistry {
            get {
                return new CacheConfig {
                    Key = Store.ActiveUsersRegistry,
                    Expiration = Store.ActiveUsersRegistryExpiration
                };
            }
        }

        public CacheConfig CountryRegistry {
            get {
                return new CacheConfig {
                    Key = Store.CountryRegistry,
                    Expiration = Store.CountryRegistryExpiration
                };
            }
        }

        public CacheConfig QuestionBankRegistry {
            get {
                return new CacheConfig {
                    Key = Store.QuestionBankRegistry,
                    Expiration = Store.QuestionBankRegistryExpiration
                };
            }
        }

        public CacheConfig ErrorRegistry {
            get {
                return new CacheConfig {
                    Key = Store.ErrorRegistry,
                    Expiration = Store.ErrorRegistryExpiration
                };
            }
        }

    }
}
