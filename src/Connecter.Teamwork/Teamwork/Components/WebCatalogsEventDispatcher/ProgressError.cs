/*
 * Describes a sync error kept in progress: the operation name, an optional entity, the distinct
 * errors, and timestamped occurrences per application GUID. EntityInfo, ErrorInfo, ExceptionInfo
 * and ErrorOccurrence are value objects whose equality compares their fields, and ProgressError
 * uses that equality to drop duplicate errors and find occurrences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sybelio;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    /// <summary>
    /// Mutable. Represents a sync error, and is recorded inside a progress object.
    /// </summary>
    internal class ProgressError
    {
        /// <summary>
        /// The name of the sync operation (e.g. AddProjectEntitiesToWebCatalog)
        /// </summary>
        public string OperationName { get; set; }

        public EntityInfo EntityInfo { get; set; }

        public List<ErrorInfo> Errors { get; set; }

        public List<ErrorOccurrence> Occurrences { get; set; }

        /// <summary>
        /// The other constructors chain here through this(), so Errors and Occurrences are never
        /// null after construction.
        /// </summary>
        public ProgressError()
        {
            Errors = new List<ErrorInfo>();
            Occurrences = new List<ErrorOccurrence>();
        }

        public ProgressError(string operationName, IEnumerable<ErrorInfo> errors)
            : this(operationName, entityInfo: null, errors: errors)
        {
        }
        
        public ProgressError(string operationName, EntityInfo entityInfo, IEnumerable<ErrorInfo> errors)
            : this()
        {
            OperationName = operationName;
            this.EntityInfo = entityInfo;
            // AddRange copies the given errors as they are, without the duplicate check that
            // AddOnlyNewErrors applies.
            Errors.AddRange(errors);
        }

        public ErrorOccurrence GetOccurenceForAppGuid(string applicationGuid)
        {
            // This returns the first occurrence whose GUID matches ordinally and case-sensitively,
            // or null if none matches.
            return Occurrences.FirstOrDefault(o => string.Equals(o.AppGUID, applicationGuid));
        }

        public void AddOccurence(string applicationGuid)
        {
            // An existing occurrence for the same application is not checked for, so one
            // application can build up several entries.
            Occurrences.Add(ErrorOccurrence.NowUtc(applicationGuid));
        }

        public void RemoveOccurenceForAppGUID(string applicationGuid)
        {
            // Only the first matching occurrence is removed; any later ones for the same
            // application stay.
            var occurrence = GetOccurenceForAppGuid(applicationGuid);

            if (occurrence != null)
            {
                Occurrences.Remove(occurrence);
            }
        }

        public void AddOnlyIfNew(ErrorInfo error)
        {
            // The check uses ErrorInfo value equality and scans the whole list, so its cost grows
            // with the number of stored errors.
            if (!Errors.Any(e => e.Equals(error)))
            {
                Errors.Add(error);
            }
        }

        public void AddOnlyNewErrors(IEnumerable<ErrorInfo> errors)
        {
            foreach (var error in errors)
            {
                // Each error is compared with the list as it stands, including errors added
                // earlier in the same call, so [A, A] added to an empty list leaves one A.
                if (!Errors.Any(e => e.Equals(error)))
                {
                    Errors.Add(error);
                }
            }
        }
    }
    
    internal class EntityInfo : ValueObject<EntityInfo>
    {
        public static EntityInfo WithType(string entityType, string guid)
        {
            return new EntityInfo(entityType, guid);
        }
 
        public string Type { get; private set; }
 
        public string Guid { get; private set; }
 
        public EntityInfo(string type, string guid)
        {
            Type = type;
            Guid = guid;
        }
 
        protected override bool EqualsCore(EntityInfo other)
        {
            return string.Equals(Type, other.Type) &&
                   string.Equals(Guid, other.Guid);
        }
 
        protected override int GetHashCodeCore()
        {
            // The multiplication binds before the XOR, so the type hash is scaled by 397 and then
            // combined with the Guid hash; entities equal by EqualsCore get equal hashes.
            return Type.GetHashCode() * 397 ^ Guid.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("Type {0}, Guid: {1}", Type, Guid);
        }
    }
    
    internal class ErrorInfo : ValueObject<ErrorInfo>
    {
        public static ErrorInfo ForException(ErrorCode errorCode, Exception ex)
        {
            return new ErrorInfo(errorCode, entityInfo: null, exceptionInfo: ExceptionInfo.FromException(ex));
        }
 
        public static ErrorInfo ForEntityWithType(string entityType, string entityGuid, ErrorCode errorCode, Exception ex = null)
        {
            // This builds the same ErrorInfo as ForEntity; the exception is converted only when
            // one is passed.
            return new ErrorInfo(errorCode, EntityInfo.WithType(entityType, entityGuid), ex == null ? null : ExceptionInfo.FromException(ex));
        }
        
        public static ErrorInfo ForEntity(string entityType, string entityID, ErrorCode errorCode, Exception ex = null)
        {
            return new ErrorInfo(errorCode, new EntityInfo(entityType, entityID), ex == null ? null : ExceptionInfo.FromException(ex));
        }
 
        public ErrorCode ErrorCode { get; private set; }
 
        public EntityInfo EntityInfo { get; private set; }
 
        public ExceptionInfo ExceptionInfo { get; private set; }

        public ErrorInfo(ErrorCode errorCode, EntityInfo entityInfo, ExceptionInfo exceptionInfo)
        {
            ErrorCode = errorCode;
            EntityInfo = entityInfo;
            ExceptionInfo = exceptionInfo;
        }
 
        protected override bool EqualsCore(ErrorInfo other)
        {
            if (other == null) return false;
            
            if (ErrorCode != other.ErrorCode) return false;
            // XOR is true when exactly one side has exception info, so an error with exception
            // details never equals one without; if both are null, the check passes.
            if (ExceptionInfo == null ^ other.ExceptionInfo == null) return false; // exclusive or
            if (ExceptionInfo != null && other.ExceptionInfo != null &&
                !ExceptionInfo.Equals(other.ExceptionInfo)) return false;
            if (EntityInfo == null ^ other.EntityInfo == null) return false; // exclusive or
            if (EntityInfo != null && other.EntityInfo != null &&
                !EntityInfo.Equals(other.EntityInfo)) return false;
            
            return true;
        }
 
        protected override int GetHashCodeCore()
        {
            var hash = ErrorCode.GetHashCode();
            // Optional parts are added to the hash only when present, matching EqualsCore, where
            // two nulls count as equal.
            if (EntityInfo != null) hash = hash*397 ^ EntityInfo.GetHashCode();
            if (ExceptionInfo != null) hash = hash*397 ^ ExceptionInfo.GetHashCode();
            return hash;
        }
    }
    
    internal class ExceptionInfo : ValueObject<ExceptionInfo>
    {
        public static ExceptionInfo FromException(Exception ex)
        {
            // The short type name is taken, not the full name, and StackTrace is null for an
            // exception that was never thrown.
            return new ExceptionInfo(ex.GetType().Name, ex.Message, ex.StackTrace);
        }
 
        public string Type { get; private set; }
 
        public string Message { get; private set; }

        public string StackTrace { get; private set; }
 
        public ExceptionInfo(string type, string message, string stackTrace)
        {
            Type = type;
            Message = message;
            StackTrace = stackTrace;
        }
 
        protected override bool EqualsCore(ExceptionInfo other)
        {
            // The stack trace is part of equality, so the same exception type and message thrown
            // from different places are different values.
            return string.Equals(Type, other.Type) &&
                   string.Equals(Message, other.Message) &&
                   string.Equals(StackTrace, other.StackTrace);
        }
 
        protected override int GetHashCodeCore()
        {
            int hash = (Type.GetHashCode() * 397) ^ Message.GetHashCode();
            // A null or empty stack trace is left out of the hash; equal values share the same
            // string, so their hashes still agree.
            if (StringUtil.IsNotNullOrEmpty(StackTrace))
            {
                hash = hash*397 ^ StackTrace.GetHashCode();
            }
            return hash;
        }

        public override string ToString()
        {
            return string.Format("Type: {0}, Message: {1}, StackTrace: {2}", Type, Message, StackTrace);
        }
    }
    
    internal class ErrorOccurrence : ValueObject<ErrorOccurrence>
    {
        public static ErrorOccurrence NowUtc(string applicationGuid)
        {
            return new ErrorOccurrence(applicationGuid, DateTime.UtcNow);
        }
        
        public string AppGUID { get; private set; }

        public DateTime OccurredAt { get; private set; }


        public ErrorOccurrence(string appGUID, DateTime occurredAt)
        {
            AppGUID = appGUID;
            OccurredAt = occurredAt;
        }

        protected override bool EqualsCore(ErrorOccurrence other)
        {
            // The timestamp is part of equality, so two occurrences for the same application at
            // different times are different values.
            return string.Equals(AppGUID, other.AppGUID) && OccurredAt.Equals(other.OccurredAt);
        }

        protected override int GetHashCodeCore()
        {
            return AppGUID.GetHashCode()*397 ^ OccurredAt.GetHashCode();
        }
    }
}
