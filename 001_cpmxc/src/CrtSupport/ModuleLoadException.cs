/*
 * Defines two exception types for a module that cannot be loaded. The base type only passes its
 * message, inner exception and serialization data on to Exception. The derived type also carries a
 * nested exception raised while the primary failure was being handled. It stores that exception
 * under the key NestedException when serialized and reads it back under the same key. Its ToString
 * prints the type, message, inner exception and nested exception in separately marked blocks.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;

#endregion

namespace CrtSupport
{
	#region ModuleLoadException

	// Generic exception to use when a module cannot be loaded.
	[Serializable()] 
	internal class ModuleLoadException : Exception
	{
		#region Constants

		/// <summary>
		/// Message text for reporting a second failure that happened after the primary one.
		/// </summary>
		public const string Nested = "A nested exception occurred after the " +
			"primary exception that caused the C++ module to fail to load.\n";

		#endregion

		#region Constructors

		// Serialization constructor.
		protected ModuleLoadException(SerializationInfo info, 
			StreamingContext context) :
			base(info, context)
		{
		}

		public ModuleLoadException(string message, Exception innerException) :
			base(message, innerException)
		{
		}

		public ModuleLoadException(string message) : base(message)
		{
		}

		#endregion
	}

	#endregion

	#region ModuleLoadExceptionHandlerException

	// Exception to handle the case when the mgdFinalException handler fails
	// with an exception of its own.
	[Serializable()] 
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		#region Data Members

		// The nested exception
		private Exception nestedException;

		#endregion

		#region Constants

		/// <summary>
		/// {0} is the runtime type, {1} the message, {2} the inner (primary) exception text and {3}
		/// the nested exception text; start and end markers keep the two traces apart.
		/// </summary>
		private const string formatString = 
            "\n" + 
            "{0}: {1}\n" +
            "--- Start of primary exception ---\n" +
            "{2}\n" +
            "--- End of primary exception ---\n\n" +
            "--- Start of nested exception ---\n" +
            "{3}\n" +
            "--- End of nested exception ---\n";

		#endregion

		#region Constructors

		// Serialization constructor 
		protected ModuleLoadExceptionHandlerException(SerializationInfo info, 
			StreamingContext context) :
			base(info, context)
		{
			// Extract our data
			NestedException = 
				(Exception)info.GetValue("NestedException", 
				typeof(Exception));
        }

		/// <summary>
		/// The innerException becomes InnerException, the primary failure; nestedException is the
		/// later failure and may be null.
		/// </summary>
		public ModuleLoadExceptionHandlerException(string message, 
			Exception innerException, Exception nestedException) : 
			base(message, innerException)
		{
			NestedException = nestedException;
		}
        
		#endregion

		#region Properties

		public Exception NestedException
		{
			get
			{
				return(nestedException);
			}

			set
			{
				nestedException = value;
			}
		}

		#endregion

		#region Overridles

		/// <summary>
		/// A null InnerException, NestedException or Message becomes string.Empty before
		/// formatting, so the marker blocks always appear, possibly empty.
		/// </summary>
		public override string ToString()
		{
			string innerString;
			if (InnerException != null)
			{
				innerString = InnerException.ToString();
			}
			else
			{
				innerString = string.Empty;
			}

			string nestedString;
			if (NestedException != null)
			{
				nestedString = NestedException.ToString();
			}
			else
			{
				nestedString = string.Empty;
			}

			string newMessage, inner, nested;
			if (Message != null)
			{
				newMessage = Message;
			}
			else
			{
				newMessage = string.Empty;
			}

			if (innerString != null)
			{
				inner = innerString;
			}
			else
			{
				inner = string.Empty;
			}

			if (nestedString != null)
			{
				nested = nestedString;
			}
			else
			{
				nested = string.Empty;
			}

			return(string.Format(formatString, GetType(), 
				newMessage, 
				inner, 
				nested)); 
		}

        [System.Security.SecurityCritical()]
		public override void GetObjectData(SerializationInfo info, 
			StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The key must match the one the serialization constructor reads, or the nested
			// exception is lost on deserialization.
			info.AddValue("NestedException", (object)NestedException, 
				typeof(Exception));
		}

		#endregion
	}

	#endregion
}
