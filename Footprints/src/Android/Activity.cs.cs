/*
 * Declares a Preserve marker attribute, a static class whose static constructor holds a reference
 * to Akavache's SQLite blob cache type, and three EventArgs types that each carry Guid ids for a
 * choice, a condition, or a condition and question.
 */
using System;

namespace Footprints.Android
{
	public class PreserveAttribute : System.Attribute
	{		
		public PreserveAttribute () {}
	}

	[Preserve]
	public static class LinkerPreserve
	{
		static LinkerPreserve()
		{
			// Any first access to LinkerPreserve raises this exception, whose message is the full
			// type name; the line keeps a compile-time reference to SQLitePersistentBlobCache.
			throw new Exception(typeof(Akavache.Sqlite3.SQLitePersistentBlobCache).FullName);
		}
	}
}

namespace Footprints.Android
{
	public class ChoiceEventArgs : EventArgs
	{
		public Guid ChoiceId { get; set; }
	}
}

namespace Footprints.Android
{
	public class ConditionEventArgs : EventArgs
	{
		public Guid ConditionId { get; set; }
	}
}

namespace Footprints.Android
{
	public class ConditionQuestionEventArgs : EventArgs
	{
		public Guid ConditionId { get; set; }
		public Guid QuestionId { get; set; }
	}
}
