/*
 * Keeps a persistent queue of offline work items in an Akavache blob cache and replays them later.
 * PendingAction describes one queued item, and PendingActionRegistry stores, lists, removes and
 * clears these items under per-action keys. PendingActionExecutor queues new items, dropping older
 * unsuccessful duplicates for answer uploads. It then runs each item through the executor
 * registered for its type and removes the items that succeeded. Assigning its answer, survey and
 * project registry properties passes each registry on to the executors of the matching types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Footprints.Core.Surveys;
using Akavache;
using Footprints.Core.Projects;

namespace Footprints.Core.Offline {
    public class PendingAction {

        public Guid Id { get; set; }
        public PendingActionType Type { get; set; }
        public string Payload { get; set; }
        public List<Tuple<string, string>> ExtraValues { get; set; }

        public DateTime DateCreated { get; set; }
        public DateTime? DateExecuted { get; set; }
        public string ExceptionMessage { get; set; }
        public bool IsSuccessful { get; set; }

        /// <summary>
        /// Readable label for the action type; any type not handled by a case below falls back to
        /// its enum name.
        /// </summary>
        public string TypeForDisplay {

            get {

                switch(Type) {
                    
                    case PendingActionType.ApproveSurveyAnswer:
                        return "Approve Survey Answer"; 
                    
                    case PendingActionType.GetSurveysSummary:
                        return "Get Survey Summary"; 
                    
                    case PendingActionType.MarkSurveyAsDraft:
                        return "Mark Survey as Draft"; 
                    
                    case PendingActionType.SubmitQuestionBank:
                        return "Submit Question Bank"; 
                    
                    case PendingActionType.UpdateMembers:
                        return "Upload Members"; 
                    
                    case PendingActionType.UpdateProject:
                        return "Upload Project"; 
                    
                    case PendingActionType.UpdateSurvey:
                        return "Upload Survey"; 
                    
                    case PendingActionType.UpdateSurveyAnswer:
                        return "Upload survey Answer"; 
                    
                    case PendingActionType.UpdateTask:
                        return "Uplaod Task"; 
                    
                    case PendingActionType.UpdateTaskMedia:
                        return "Upload Task Media"; 
                    
                    case PendingActionType.UploadAnswerMedia:
                        return "Upload Answer Recording"; 
                    
                    case PendingActionType.UploadProjectMedia:
                        return "Upload Project Media"; 
                    
                    case PendingActionType.UseQuestionBank:
                        return "Use Question Bank";
                    case PendingActionType.UpdateInterviewId:
                        return "Update Interview Id";
                }

                return Type.ToString();
            }
        }

        /// <summary>
        /// Each new action is stamped with the current UTC time, which GetCollectionAsync sorts by
        /// to keep queue order, and with a fresh Guid that forms its own cache key. ExtraValues
        /// starts empty, so callers can add to it without a null check.
        /// </summary>
        public PendingAction() {
            
            DateCreated = DateTime.UtcNow;
            Id = Guid.NewGuid();
            ExtraValues = new List<Tuple<string, string>>();
        }
    }

    public class ExecutionMessage {
        
        public string Message { get; set; }
        public bool IsError { get; set; }

        public ExecutionMessage() { }

        /// <summary>
        /// Leaves IsError false, so ExecuteAsync treats a result carrying this message as a success
        /// and removes the action.
        /// </summary>
        public ExecutionMessage(string message) {
            Message = message;
        }
        
        /// <summary>
        /// Marks the message as an error, so ExecuteAsync keeps the action queued and counts it as
        /// failed or unauthorized.
        /// </summary>
        public ExecutionMessage(Exception ex) {
            Message = ex.Message;
            IsError = true;
        }
    }

    public class PendingActionExecutor {

        PendingActionRegistry _registry;
        AnswerRegistry _answerRegistry;
        SurveyRegistry _surveyRegistry;
        ProjectRegistry _projectRegistry;
        /// <summary>
        /// Holds one executor per action type; ExecuteAsync looks the executor up by the action's
        /// Type.
        /// </summary>
        Dictionary<PendingActionType, IExecutor> Executors { get; set; }
        /// <summary>
        /// Messages from executed results collect here across calls, because ExecuteAsync appends
        /// to this list and does not clear it.
        /// </summary>
        public List<ExecutionMessage> Logs { get; set; }
        public PendingActionExecutor(PendingActionRegistry registry) {
            _registry = registry;
            Logs = new List<ExecutionMessage>();
            Executors = new Dictionary<PendingActionType, IExecutor>();
            // Registers the shared executor list at construction; the registries that some
            // executors use are supplied later through the properties below.
            AppendExecutors(Footprints.Core.Offline.Executors.List.ToArray());
        }

        /// <summary>
        /// True when any stored action is a survey summary request, whatever its success state.
        /// </summary>
        public async Task<bool> HasSurveySummmaryAction()
        {
            return (await _registry.GetCollectionAsync())
                .Any(c => c.Type == PendingActionType.GetSurveysSummary);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when a type already has an executor, so a second
        /// executor cannot replace the first this way.
        /// </summary>
        public void AppendExecutors(params IExecutor[] executors) {

            foreach(var e in executors) {
                Executors.Add(e.Type, e);
            }
        }

        /// <summary>
        /// For answer uploads and answer media, every earlier unsuccessful action of the same type
        /// whose Payload contains payloadId is removed before the new one is stored. This means
        /// only the latest action for that answer remains queued. With a blank payloadId, or with
        /// any other type, the action is simply stored.
        /// </summary>
        public async Task AppendAsync(PendingAction action, string payloadId = "")
        {
            if (!string.IsNullOrWhiteSpace(payloadId))
            {
                if (action.Type == PendingActionType.UpdateSurveyAnswer
                    || action.Type == PendingActionType.UploadAnswerMedia)
                {
                    var existing = (await GetPendingActionsAsync())
                        .Where(c => c.Type == action.Type
                                 && c.Payload.Contains(payloadId)
                                 && !c.IsSuccessful).ToList();

                    if (existing.Any())
                    {
                        foreach (var e in existing)
                        {
                            await _registry.RemoveAsync(e.Id);
                        }
                    }
                }
            }

            await _registry.StoreAsync(action);
        }

        public async Task<IEnumerable<PendingAction>> GetPendingActionsAsync() {

            return await _registry.GetCollectionAsync();
        }

        /// <summary>
        /// Returns (succeeded, failed, unauthorized). Example: take three results, one with a
        /// non-error message, one carrying an UnauthorizedAccessException and one with an error
        /// message. They give (1, 1, 1), and only the first is removed from the queue.
        /// </summary>
        public async Task<Tuple<int, int, int>> ExecuteAsync(string sessionId)
        {
            int success = 0, failed = 0, unauthorized = 0;
            try {

                var actions = await _registry.GetCollectionAsync();

                var results = new List<Result<ExecutionResult>>();

                foreach(var action in actions) {

                    // One after another, in the order queued: the executors read, change and save
                    // the same stored items. A type with no registered executor throws here, which
                    // lands in the outer catch and returns the counts as they stand.
                    results.Add(await Executors[action.Type].ExecuteAsync(action, sessionId));
                }

                // Removal waits until every action has run. If an executor throws in the loop
                // above, no action is removed and the result is (0, 0, 0).
                foreach(var result in results) {

                    if(result.Value?.Message != null) {
                        Logs.Add(result.Value.Message);
                    }

                    // Only a message with IsError false counts as a success. A null Value or a
                    // null Message falls to the else branch, because the null-conditional
                    // comparison is then false.
                    if(result.Value?.Message?.IsError == false) {

                        await _registry.RemoveAsync(result.Value.PendingActionId);

                        success++;
                    }
                    else {
                        // Unauthorized results are counted apart from other failures; both kinds
                        // stay queued for the next run.
                        if(result.ExceptionObject is UnauthorizedAccessException) {
                            unauthorized++;
                        }
                        else {
                            failed++;
                        }
                    }
                }

                return Tuple.Create(success, failed, unauthorized);
            }
            catch(Exception) {
                return Tuple.Create(success, failed, unauthorized);
            }
        }

        public AnswerRegistry AnswerRegistry {

            get { return _answerRegistry; }
            // Hands the answer registry to each answer-related executor that is registered. The
            // executor under each type must be of the named class, because the as cast feeds
            // straight into the assignment. Setting null stores null here but leaves the
            // executors' earlier registry in place.
            set {
                _answerRegistry = value;

                if (_answerRegistry != null)
                {
                    if (Executors.ContainsKey(PendingActionType.UpdateSurveyAnswer))
                    {
                        (Executors[PendingActionType.UpdateSurveyAnswer] as UpdateSurveyAnswerExecutor).Registry = _answerRegistry;
                    }

                    if (Executors.ContainsKey(PendingActionType.UploadAnswerMedia))
                    {
                        (Executors[PendingActionType.UploadAnswerMedia] as UploadAnswerMediaExecutor).Registry = _answerRegistry;
                    }

                    if (Executors.ContainsKey(PendingActionType.ApproveSurveyAnswer))
                    {
                        (Executors[PendingActionType.ApproveSurveyAnswer] as ApproveSurveyAnswerExecutor).Registry = _answerRegistry;
                    }

                    if (Executors.ContainsKey(PendingActionType.UpdateInterviewId))
                    {
                        (Executors[PendingActionType.UpdateInterviewId] as UpdateInterviewIdExecutor).Registry = _answerRegistry;
                    }
                }
            }
        }

        public SurveyRegistry SurveyRegistry {

            get { return _surveyRegistry; }
            // Does the same hand-off for the survey update and survey summary executors.
            set {
                _surveyRegistry = value;
                if(_surveyRegistry != null)
                {
                    if (Executors.ContainsKey(PendingActionType.UpdateSurvey))
                    {
                        (Executors[PendingActionType.UpdateSurvey] as UpdateSurveyExecutor).Registry = _surveyRegistry;
                    }
                    if (Executors.ContainsKey(PendingActionType.GetSurveysSummary))
                    {
                        (Executors[PendingActionType.GetSurveysSummary] as GetSurveysSummmaryExecutor).Registry = _surveyRegistry;
                    }
                }
            }
        }
        

        public ProjectRegistry ProjectRegistry
        {
            get
            {
                return _projectRegistry;
            }
            // Only the project media executor receives the project registry.
            set
            {
                _projectRegistry = value;
                if (_projectRegistry != null)
                {
                    if (Executors.ContainsKey(PendingActionType.UploadProjectMedia))
                    {
                        (Executors[PendingActionType.UploadProjectMedia] as UploadProjectMediaExecutor).Registry = _projectRegistry;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Stores each PendingAction as its own object in the blob cache, under a key built from the
    /// config and the action's Id.
    /// </summary>
    public class PendingActionRegistry {

        IBlobCache _cache;
        CacheConfig _registryConfig;

        public PendingActionRegistry(IBlobCache cache, CacheConfig registryConfig) {
            
            _cache = cache;
            _registryConfig = registryConfig;
        }

        /// <summary>
        /// Returns the actions oldest first by DateCreated, which sets the execution order. Any
        /// cache exception yields an empty list instead of an error.
        /// </summary>
        public async Task<IEnumerable<PendingAction>> GetCollectionAsync()
        {
            try
            {
                var data = await _cache.GetAllObjects<PendingAction>();

                return data.OrderBy(x => x.DateCreated);
            }
            catch (Exception)
            {
            }

            return new List<PendingAction>();
        }

        public string GetKey(Guid taskId)
        {

            // The key is the config's string form, a dash and the Guid. StoreAsync, RemoveAsync
            // and DeleteAllAsync all build it here, so they reach the same entry.
            return _registryConfig + "-" + taskId;
        }

        public async Task RemoveAsync(Guid taskId)
        {

            try
            {
                // Any exception from the cache is discarded, so callers cannot tell whether the
                // entry was removed.
                await _cache.Invalidate(GetKey(taskId));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Clears only the keys derived from the currently listed actions. If listing fails, it
        /// gets an empty list and removes nothing.
        /// </summary>
        public async Task DeleteAllAsync()
        {

            try
            {
                // Only the pending actions: the cache is shared with the surveys and the sensors.
                var actions = await GetCollectionAsync();
                await _cache.InvalidateObjects<PendingAction>(actions.Select(x => GetKey(x.Id)));
            }
            catch (Exception) { }
        }

        public async Task<Result<None>> StoreAsync(PendingAction action)
        {

            try
            {
                // Storing an action whose Id is already present replaces the stored copy; each
                // entry expires after the config's Expiration.
                await _cache.InsertObject(GetKey(action.Id), action, _registryConfig.Expiration);

                return Result<None>.True(None.Instance);
            }
            catch (Exception ex)
            {
                // A failure comes back as a false Result holding the exception rather than being
                // thrown.
                return Result<None>.False(ex);
            }
        }
    }
}
