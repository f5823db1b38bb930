/*
 * Uploads one queued media item attached to a survey answer, then marks that media as submitted
 * inside the locally stored answer. Finding the record takes three steps: the survey answer by
 * SurveyId and SurveyAnswerId, the question answer inside it by QuestionAnswerId, and then the
 * media entry by its id. If any step finds nothing, the update is skipped. The action is reported
 * done whatever the HTTP status; only the local mark depends on a 200 reply.
 */
using Footprints.Core.API;
using Footprints.Core.Surveys;
using Footprints.Payload;
using Footprints.Payload.REST;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Footprints.Core.Offline
{
    public class UploadAnswerMediaExecutor : IExecutor
    {
        public AnswerRegistry Registry;
        public PendingActionType Type { get; set; }

        public ExecutionMessage Message { get; set; }

        public UploadAnswerMediaExecutor()
        {
            Type = PendingActionType.UploadAnswerMedia;
        }

        /// <summary>
        /// Static, so every instance shares it: only one read-modify-save of an answer record runs
        /// at a time. Without it, two uploads finishing together could each load the same record,
        /// and one save would overwrite the other's IsSubmitted flag. The upload itself runs
        /// outside the lock.
        /// </summary>
        private static SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                QuestionAnswerMedia payload = JsonConvert.DeserializeObject<QuestionAnswerMedia>(action.Payload);

                var api = new SurveyAnswerAPI();
                HttpResponseMessage res = await api.UploadMediaAsync(sessionId, payload);

                Message = new ExecutionMessage($"Execute SurveyAnswerAPI.UploadMedia");

                // Only an exact 200 counts; any other status, including other 2xx codes, skips the
                // local mark.
                if (res.StatusCode == System.Net.HttpStatusCode.OK && Registry != null)
                {
                    await _semaphore.WaitAsync();
                    try
                    {
                        var answResult = await Registry.GetSurveyAnswerAsync(payload.SurveyId, payload.SurveyAnswerId);
                        if (answResult.IsFound)
                        {
                            var answer = answResult.Item.Answers.FirstOrDefault(x => x.Id == payload.QuestionAnswerId);
                            if (answer != null)
                            {
                                // The id compared is the one read through the payload's Media
                                // type.
                                var media = answer.MediaList.FirstOrDefault(x => x.Id == ((Media)payload).Id);
                                if (media != null)
                                {
                                    media.IsSubmitted = true;
                                    // The changed media is written back into the answer, and the
                                    // answer into the survey answer, before the single save below.
                                    answer.AddOrUpdateMedia(media);
                                    answResult.Item.AddOrUpdateAnswer(answer);

                                    await Registry.SaveAnswersAsync(answResult.Item);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Released in finally, so a failing lookup or save cannot leave the
                        // semaphore held and block every later upload.
                        _semaphore.Release();
                    }
                }
                return Result<ExecutionResult>.True(new ExecutionResult(action.Id, Message));
            }
            catch (Exception ex)
            {
                return Result<ExecutionResult>.False(ex);
            }
        }
    }
}
