/*
 * Edits one survey question. It copies a stored question, a question from another survey version
 * or a question bank entry into the bound QuestionViewModel. It then writes the form back into the
 * survey version kept by SurveyRegistry and reports each save through three subjects. Each
 * operation fetches the version again by Form.SurveyVersionId and wraps its survey in a
 * SurveyManager; changing operations store a clone with UpdateAsync without saving.
 * SurveyVersionId must therefore be set first, since its Value is read unchecked. Question bank
 * use, bank submission and finalizing are queued as PendingAction records instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Footprints.Payload;
using Footprints.Core;
using Footprints.Core.Offline;
using Lookup = Footprints.Payload.REST.Lookup;

using ReactiveUI;
using Newtonsoft.Json;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Footprints.Core.Surveys.ViewModels
{
    public class QuestionFormViewModel : ReactiveObject
    {
        /// <summary>
        /// Fires the SaveQuestion outcome: true when SaveAsync returned a true result, false
        /// otherwise. MoveBeforeAsync and MoveAfterAsync also push true here after a successful
        /// update.
        /// </summary>
        Subject<bool> _onQuestionSaved;
        public IObservable<bool> OnQuestionSaved { get { return _onQuestionSaved; } }

        /// <summary>
        /// Fires the SaveAsync outcome started by AddSubQuestion, true or false, in the same way as
        /// OnQuestionSaved.
        /// </summary>
        Subject<bool> _onAddSubQuestion;
        public IObservable<bool> OnAddSubQuestion { get { return _onAddSubQuestion; } }

        /// <summary>
        /// Fires the SaveAsync outcome started by SaveQuestionAndGoToNext, true or false.
        /// </summary>
        Subject<bool> _onNext;
        public IObservable<bool> OnNext { get { return _onNext; } }

        SurveyRegistry _registry;
        QuestionBankRegistry _bankRegistry;
        PendingActionExecutor _executor;

        /// <summary>
        /// Bound fields of the question being edited; GetQuestion reads them to build the question
        /// that is written back.
        /// </summary>
        public QuestionViewModel Form { get; set; }

        public ReactiveCommand<object, object> AddSubQuestion { get; set; }
        public ReactiveCommand<object, object> SaveQuestion { get; set; }
        public ReactiveCommand<object, object> SaveQuestionAndGoToNext { get; set; }

        /// <summary>
        /// Non-empty when the edited question sits under a parent. SaveAsync then links it as a
        /// sub-question or, with ConditionId also set, as a target of one of the parent's
        /// conditional navigations.
        /// </summary>
        Guid _parentQuestionId;
        public Guid ParentQuestionId
        {
            get { return _parentQuestionId; }
            set { this.RaiseAndSetIfChanged(ref _parentQuestionId, value); }
        }

        /// <summary>
        /// Id of a conditional navigation on the parent question; SaveAsync reads it only when
        /// ParentQuestionId is non-empty.
        /// </summary>
        Guid _conditionId;
        public Guid ConditionId
        {
            get { return _conditionId; }
            set { this.RaiseAndSetIfChanged(ref _conditionId, value); }
        }

        /// <summary>
        /// The survey question being edited, null while a new one is created. GetQuestion writes
        /// the form onto this same instance, and whether it is null picks add or update in
        /// SaveAsync.
        /// </summary>
        public Question Question { get; set; }
        /// <summary>
        /// Set by LoadParentAsync; GetQuestionNumberAsync numbers a new question under it when it
        /// is set.
        /// </summary>
        public Question Parent { get; set; }

        public List<Section> Sections { get; set; }

        /// <summary>
        /// Languages GetQuestion uses to add one choice per language; SetLookup assigns it and
        /// ignores null.
        /// </summary>
        public Lookup Lookup { get; set; }

        public QuestionFormViewModel(SurveyRegistry registry, QuestionBankRegistry bankRegistry, PendingActionExecutor executor)
        {
            _registry = registry;
            _bankRegistry = bankRegistry;
            _executor = executor;

            _onQuestionSaved = new Subject<bool>();
            _onAddSubQuestion = new Subject<bool>();
            _onNext = new Subject<bool>();

            Sections = new List<Section>();

            Form = new QuestionViewModel();

            // Each command only returns its parameter; the work happens in the subscriptions
            // below, which pass that parameter to SaveAsync, where it is not used.
            AddSubQuestion = ReactiveCommand.Create<object, object>(p => p);
            SaveQuestion = ReactiveCommand.Create<object, object>(p => p);
            SaveQuestionAndGoToNext = ReactiveCommand.Create<object, object>(p => p);
            
            // The handler is an async lambda, so Subscribe does not wait for the save; the subject
            // fires later, once SaveAsync completes, with false for any result that is not true.
            AddSubQuestion.Subscribe(async x =>
            {
                if ((await SaveAsync(x)).IsTrue)
                    _onAddSubQuestion.OnNext(true);
                else
                    _onAddSubQuestion.OnNext(false);
            });

            SaveQuestion.Subscribe(async x =>
            {
                if ((await SaveAsync(x)).IsTrue)
                    _onQuestionSaved.OnNext(true);
                else
                    _onQuestionSaved.OnNext(false);
            });

            SaveQuestionAndGoToNext.Subscribe(async x =>
            {
                if ((await SaveAsync(x)).IsTrue)
                    _onNext.OnNext(true);
                else
                    _onNext.OnNext(false);
            });
        }

        //Functions
        public async Task LoadQuestionAsync(Guid id)
        {
            // Finds the question by id in the current version and copies its fields onto Form. A
            // missing id sets Question to null and leaves Form as it was; a missing version
            // changes nothing.
            var response = await _registry.GetVersionAsync(Form.SurveyVersionId.Value);
            if (response.IsFound)
            {
                var sm = new SurveyManager(response.Item.Survey);
                Question = sm.Find(id);
                if (Question != null)
                {
                    // A question without a parent leaves ParentQuestionId at whatever value it
                    // already had.
                    if (Question.ParentId.HasValue)
                    {
                        ParentQuestionId = Question.ParentId.Value;
                    }

                    Form.Content = Question.Content;
                    Form.QuestionTypeId = Question.QuestionTypeId;
                    Form.RangeMaximum = Question.RangeMaximum;
                    // New ReactiveList instances are built from the question's collections, so
                    // adding or removing form items leaves the question's lists alone until
                    // GetQuestion assigns them; the item objects are shared.
                    Form.QuestionCategoryIds = new ReactiveList<Guid>(Question.CategoryIds);
                    Form.QuestionChoices = new ReactiveList<QuestionChoice>(Question.Choices);
                    Form.Conditions = new ReactiveList<QuestionConditionalNavigation>(Question.ConditionalNavigations);
                    Form.Level = Question.Level;
                    Form.SectionId = Question.SectionId;
                }
            }
        }

        /// <summary>
        /// Copies a question from another survey version onto Form, including its Id. Question is
        /// left untouched, so if it is null a later GetQuestion builds a new question carrying that
        /// id. Returns false if the version or the question is missing.
        /// </summary>
        public async Task<bool> LoadQuestionFromDifferentSurveyAsync(Guid surveyVersionId, Guid questionId)
        {
            var response = await _registry.GetVersionAsync(surveyVersionId);
            if (response.IsFound)
            {
                var sm = new SurveyManager(response.Item.Survey);
                var question = sm.Find(questionId);

                if (question != null)
                {
                    Form.Id = question.Id;
                    Form.Content = question.Content;
                    Form.QuestionTypeId = question.QuestionTypeId;
                    Form.QuestionCategoryIds = new ReactiveList<Guid>(question.CategoryIds);
                    Form.QuestionChoices = new ReactiveList<QuestionChoice>(question.Choices);
                    Form.Conditions = new ReactiveList<QuestionConditionalNavigation>(question.ConditionalNavigations);
                    Form.Level = question.Level;
                    Form.SubQuestions = question.SubQuestions;

                    // The section is not carried over; the copy starts with no section.
                    Form.SectionId = null;

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fills Form from a question bank entry and queues a UseQuestionBank pending action whose
        /// payload is the bank id serialized by Json.NET as a quoted GUID string. Returns false,
        /// queuing nothing, when the entry is missing.
        /// </summary>
        public async Task<bool> LoadQuestionFromQuestionBankAsync(Guid questionBankId)
        {
            var response = await _bankRegistry.GetQuestionAsync(questionBankId);
            if (response.IsFound)
            {
                var questionBankQuestion = response.Item;
                Form.Content = questionBankQuestion.Content;
                Form.QuestionTypeId = questionBankQuestion.QuestionTypeId;
                Form.RangeMaximum = questionBankQuestion.RangeMaximum;
                Form.QuestionChoices = new ReactiveList<QuestionChoice>(questionBankQuestion.Choices);

                // Sub-questions are copied only for FamilyTiesList and Segment types; for other
                // types Form.SubQuestions keeps its previous value.
                if (questionBankQuestion.QuestionTypeId == (int)QuestionType.FamilyTiesList ||
                    questionBankQuestion.QuestionTypeId == (int)QuestionType.Segment)
                {
                    Form.SubQuestions = questionBankQuestion.SubQuestions;
                }
                if (questionBankQuestion.QuestionTypeId == (int)QuestionType.Segment)
                {
                    // Headlines go on the form, so they reach a new question as well as a loaded one.
                    Form.Headlines = questionBankQuestion.Headlines;
                }

                //Add action to PendingActions
                var action = new PendingAction()
                {
                    DateCreated = DateTime.UtcNow,
                    Type = PendingActionType.UseQuestionBank,
                    Payload = JsonConvert.SerializeObject(questionBankId)
                };
                // The action is queued after Form has been filled, so an exception from
                // AppendAsync leaves the form already changed.
                await _executor.AppendAsync(action);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Parent becomes null when the id is not found, but stays as it was when the version
        /// itself is missing.
        /// </summary>
        public async Task LoadParentAsync(Guid id)
        {
            var response = await _registry.GetVersionAsync(Form.SurveyVersionId.Value);
            if (response.IsFound)
            {
                var sm = new SurveyManager(response.Item.Survey);
                Parent = sm.Find(id);
            }
        }

        /// <summary>
        /// Builds the question to write back: the edited Question when set, otherwise a new one
        /// that takes Form.Id when that is non-empty. For MultipleChoiceOrSpecify it also adds
        /// choices to Form.QuestionChoices, so every call can change the form.
        /// </summary>
        Question GetQuestion()
        {
            var question = Question;
            if (question == null)
            {
                question = new Question();
                if (Form.Id != Guid.Empty)
                    question.Id = Form.Id;
            }
            question.Content = Form.Content;
            question.CategoryIds = Form.QuestionCategoryIds;
            question.QuestionTypeId = Form.QuestionTypeId;

            //Set Choice Counterpart Ids
            if (question.QuestionTypeId == (int)QuestionType.MultipleChoiceOrSpecify
                && Lookup != null && Lookup.Languages.Any())
            {
                // Each lookup language with no choice of its LanguageId gets a new choice named
                // after the language and flagged NeedsAdditionalInput. Example: languages A and B
                // with a choice only for A add one choice for B; a second call adds nothing,
                // because B now matches.
                foreach (var lang in Lookup.Languages)
                {
                    var similar = Form.QuestionChoices.FirstOrDefault(x => x.LanguageId == lang.Id);
                    if (similar == null)
                    {
                        similar = new QuestionChoice(lang.Name);
                        similar.Id = Guid.NewGuid();
                        similar.LanguageId = lang.Id;
                        similar.NeedsAdditionalInput = true;
                        Form.QuestionChoices.Add(similar);
                    }
                }
            }

            question.Choices = Form.QuestionChoices;
            question.RangeMaximum = Form.RangeMaximum;
            question.ConditionalNavigations = Form.Conditions;
            question.SectionId = Form.SectionId;

            // Sub-questions and headlines replace the question's own only when the form has some,
            // so an empty form list keeps the sub-questions already on the question.
            if (Form.SubQuestions.Any())
                question.SubQuestions = Form.SubQuestions;
            if (Form.Headlines != null)
                question.Headlines = Form.Headlines;

            return question;
        }

        /// <summary>
        /// Returns the SurveyManager itself as the sequence of questions, or an empty array when
        /// the version is missing.
        /// </summary>
        public async Task<IEnumerable<Question>> GetAllSurveyQuestionsAsync()
        {
            var response = await _registry.GetVersionAsync(Form.SurveyVersionId.Value);
            if (response.IsFound)
                return new SurveyManager(response.Item.Survey);
            else
                return new Question[0];
        }

        /// <summary>
        /// There are three cases. With a parent and a condition, the question is added or updated
        /// and its id is appended once to that condition's navigation on the parent. With a parent and
        /// no condition, it becomes a sub-question. With no parent, it is a root question. The
        /// result is written to the registry without saving.
        /// </summary>
        public async Task<Result<SurveyVersion>> SaveAsync(object x)
        {
            // Returns False when the version is missing or when ParentQuestionId matches no
            // question; otherwise the result of UpdateAsync.
            var response = await _registry.GetVersionAsync(Form.SurveyVersionId.Value);
            if (response.IsFound)
            {
                var sm = new SurveyManager(response.Item.Survey);

                //Get Question
                var question = GetQuestion();
                
                //If we have a ParentQuestionId, we are a sub question OR an array question
                if (this.ParentQuestionId != Guid.Empty)
                {
                    // A parent id that no longer resolves stops the save before anything is
                    // written to the registry.
                    var parentQuestion = sm.Find(ParentQuestionId);
                    if (parentQuestion != null)
                    {
                        //We are part of a question conditional
                        if (this.ConditionId != Guid.Empty)
                        {
                            //Add/Update Question
                            if (Question != null)
                            {
                                // The question returned by Update or AddEnd supplies the Id placed
                                // in the navigation below.
                                question = sm.Update(question);
                            }
                            else
                            {
                                //Add the question if we aren't updating it
                                question = sm.AddEnd(question);
                            }

                            //Find the navigation to update
                            var navigation = parentQuestion.ConditionalNavigations.FirstOrDefault(c => c.Id == ConditionId);
                            // An unknown ConditionId still lets the question be added or updated,
                            // but links it to nothing and leaves the parent unchanged.
                            if (navigation != null)
                            {
                                // A question saved again is already in the navigation and is
                                // not appended twice.
                                if (!navigation.Navigation.Contains(question.Id))
                                    navigation.Navigation.Add(question.Id);

                                //Update Parent
                                sm.Update(parentQuestion);
                            }
                        }
                        //We are a sub question
                        else
                        {
                            //Update
                            if (Question != null)
                            {
                                // On update the parent link is set again; a new sub-question is
                                // linked through AddSubQuestion instead, and the question variable
                                // is not replaced in either case.
                                question.ParentId = ParentQuestionId;
                                sm.Update(question);
                            }
                            //Create
                            else
                            {
                                sm.AddSubQuestion(parentQuestion, question);
                            }
                        }
                    }
                    else
                        return Result<SurveyVersion>.False();
                }
                //We are a root question
                else
                {
                    //Add/Update Question
                    if (Question != null)
                    {
                        question = sm.Update(question);
                    }
                    else
                    {
                        question = sm.AddEnd(question);
                    }
                }
                
                //Set Id in viewmodel - We want to make sure we arent adding multiple times if saved multiple times now
                this.Form.Id = question.Id;
                // Later saves go through Update because Question is now non-null.
                this.Question = question;

                // The clone is taken after all changes, so the stored survey includes both the
                // question and any changed parent navigation.
                var updated = sm.CloneSurvey();
                return await _registry.UpdateAsync(Form.SurveyVersionId.Value, updated, false); //Dont save now
            }

            return Result<SurveyVersion>.False();
        }

        /// <summary>
        /// Adds questionId to the navigation with conditionId on the question built from the form,
        /// then adds or updates that question and stores a clone without saving. An id already
        /// present returns True with the unchanged version and writes nothing. Returns False when
        /// the version or navigation is missing.
        /// </summary>
        public async Task<Result<SurveyVersion>> AddQuestionToParentConditionAsync(Guid questionId, Guid conditionId)
        {
            var response = await _registry.GetVersionAsync(Form.SurveyVersionId.Value);
            if (response.IsFound)
            {
                var sv = response.Item;
                var sm = new SurveyManager(sv.Survey);

                //Get Question
                var question = GetQuestion();
                if (question == null)
                    return Result<SurveyVersion>.False();

                //Find Navigation
                var navigation = question.ConditionalNavigations.FirstOrDefault(c => c.Id == conditionId);
                if (navigation == null)
                    return Result<SurveyVersion>.False();

                //Check if question already exists
                if (navigation.Navigation.Contains(questionId))
                {
                    return Result<SurveyVersion>.True(sv);
                }

                //Add to the navigation
                navigation.Navigation.Add(questionId);

                //Add or Update
                if (this.Form.Id == Guid.Empty)
                {
                    // Unlike SaveAsync, the choice between adding and updating rests on Form.Id
                    // rather than on Question, and Question is not set afterwards.
                    question = sm.AddEnd(question);
                }
                else
                {
                    question = sm.Update(question);
                }

                //Set Id in viewmodel - We want to make sure we arent adding multiple times if saved multiple times now
                this.Form.Id = question.Id;

                var updated = sm.CloneSurvey();
                return await _registry.UpdateAsync(Form.SurveyVersionId.Value, updated, false); //Dont save now
            }

            return Result<SurveyVersion>.False();
        }
        
        /// <summary>
        /// Returns true when no version is found, when a new question would go into a survey that
        /// has no questions, or when the edited question has no previous root.
        /// </summary>
        public async Task<bool> IsFirstQuestionAsync()
        {
            var response = await _registry.GetVersionAsync(Form.SurveyVersionId.Value);
            if (response.IsFound)
            {
                var sm = new SurveyManager(response.Item.Survey);

                if (Question == null)
                {
                    //Is the first add
                    return !sm.Any();
                }

                return sm.PreviousRoot(Question) == null;
            }
            return true;
        }

        /// <summary>
        /// PreviousRoot and NextRoot receive Question as it is, which is null for a new question;
        /// null is returned when the version is missing.
        /// </summary>
        public async Task<Question> GetPreviousQuestionAsync()
        {
            var response = await _registry.GetVersionAsync(Form.SurveyVersionId.Value);
            if(response.IsFound)
            {
                var sm = new SurveyManager(response.Item.Survey);
                return sm.PreviousRoot(Question);
            }
            return null;
        }

        public async Task<Question> GetNextQuestionAsync()
        {
            var response = await _registry.GetVersionAsync(Form.SurveyVersionId.Value);
            if (response.IsFound)
            {
                var sm = new SurveyManager(response.Item.Survey);
                return sm.NextRoot(Question);
            }
            return null;
        }

        /// <summary>
        /// Keeps every section except the one named Demographic; Sections stays unchanged when the
        /// version is missing.
        /// </summary>
        public async Task LoadSectionsAsync()
        {
            var response = await _registry.GetVersionAsync(Form.SurveyVersionId.Value);
            if (response.IsFound)
            {
                var sections = response.Item.Survey.Sections.ToList();

                //Remove Demographic section
                sections = sections.Where(x => x.Name != "Demographic").ToList();

                Sections = sections;
            }
        }

        /// <summary>
        /// Moves the question built from the form relative to the question with the given id and
        /// stores a clone without saving. A successful update fires OnQuestionSaved with true; a
        /// failed one fires nothing. Returns null when the version is missing or MoveBefore returns
        /// null.
        /// </summary>
        public async Task<Question> MoveBeforeAsync(Guid id)
        {
            var response = await _registry.GetVersionAsync(Form.SurveyVersionId.Value);
            if (response.IsFound)
            {
                var sm = new SurveyManager(response.Item.Survey);

                //Get Question
                var question = GetQuestion();
                
                question = sm.MoveBefore(id, question);
                // When MoveBefore returns null, Question and Form.Id keep their values, but the
                // survey clone is still written.
                if (question != null)
                {
                    this.Question = question;
                    this.Form.Id = question.Id;
                }
                var updated = sm.CloneSurvey();
                if ((await _registry.UpdateAsync(Form.SurveyVersionId.Value, updated, false)).IsTrue)//Dont save now
                {
                    _onQuestionSaved.OnNext(true);
                }
                return question;
            }

            return null;
        }

        /// <summary>
        /// Same steps as MoveBeforeAsync, using MoveAfter, with the same state updates and signal.
        /// </summary>
        public async Task<Question> MoveAfterAsync(Guid id)
        {
            var response = await _registry.GetVersionAsync(Form.SurveyVersionId.Value);
            if (response.IsFound)
            {
                var sm = new SurveyManager(response.Item.Survey);

                //Get Question
                var question = GetQuestion();

                question = sm.MoveAfter(id, question);
                if (question != null)
                {
                    this.Question = question;
                    this.Form.Id = question.Id;
                }
                var updated = sm.CloneSurvey();
                if ((await _registry.UpdateAsync(Form.SurveyVersionId.Value, updated, false)).IsTrue)//Dont save now
                {
                    _onQuestionSaved.OnNext(true);
                }
                return question;
            }

            return null;
        }

        /// <summary>
        /// An existing question returns its own NumberForDisplay. A new root question gets one more
        /// than the count of parentless questions, e.g. 4 when three exist; under a parent numbered
        /// 2 with two sub-questions it gets 2.3. Returns an empty string when the version is
        /// missing.
        /// </summary>
        public async Task<string> GetQuestionNumberAsync()
        {
            if (this.Question != null)
            {
                return this.Question.NumberForDisplay;
            }

            var response = await _registry.GetVersionAsync(Form.SurveyVersionId.Value);
            if (response.IsFound)
            {
                var sm = new SurveyManager(response.Item.Survey);

                if (this.Parent == null)
                {
                    return (sm.Where(c => !c.ParentId.HasValue).Count() + 1).ToString();
                }
                else
                {
                    return this.Parent.NumberForDisplay + "." + (this.Parent.SubQuestions.Count() + 1).ToString();
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Finds the condition on Form before reading the registry; an unknown condition returns an
        /// empty list at once.
        /// </summary>
        public async Task<List<Question>> GetConditionQuestionsAsync(Guid conditionId)
        {
            var questions = new List<Question>();

            var conditionalNavigation = Form.Conditions.FirstOrDefault(x => x.Id == conditionId);
            if (conditionalNavigation == null)
                return questions;

            var questionIds = conditionalNavigation.Navigation;

            var response = await _registry.GetVersionAsync(Form.SurveyVersionId.Value);
            if (response.IsFound)
            {
                var sm = new SurveyManager(response.Item.Survey);
                // Questions come back in navigation order, and ids that no longer resolve are
                // skipped.
                foreach (var qId in questionIds)
                {
                    var question = sm.Find(qId);
                    if (question != null)
                        questions.Add(question);
                }
            }

            return questions;
        }

        /// <summary>
        /// Removes every occurrence of the id from the form's condition; the survey version changes
        /// only on a later save, which passes Form.Conditions through GetQuestion.
        /// </summary>
        public void RemoveQuestionFromCondition(Guid conditionId, Guid questionId)
        {
            var conditionalNavigation = Form.Conditions.FirstOrDefault(x => x.Id == conditionId);
            if (conditionalNavigation == null)
                return;
            conditionalNavigation.Navigation.RemoveAll(x => x == questionId);
        }

        public void SetLookup(Lookup lookup)
        {
            if (lookup != null)
            {
                this.Lookup = lookup;
            }
        }

        /// <summary>
        /// Queues a SubmitQuestionBank action carrying the edited question's id as JSON. Returns
        /// false for an empty id or any exception; a null Question throws on the Id access and ends
        /// here too.
        /// </summary>
        public async Task<bool> AddToQuestionBank()
        {
            try
            {
                if (this.Question.Id == Guid.Empty)
                    return false;

                //Add action to PendingActions
                var action = new PendingAction()
                {
                    DateCreated = DateTime.UtcNow,
                    Type = PendingActionType.SubmitQuestionBank,
                    Payload = JsonConvert.SerializeObject(this.Question.Id),
                };
                await _executor.AppendAsync(action);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Queues an UpdateSurvey action holding the ToREST form of a clone of the current survey,
        /// marked finalized and unlocked; the registry itself is not written. Returns false when
        /// the version is missing or anything throws.
        /// </summary>
        public async Task<bool> FinalizeSurvey()
        {
            try
            {
                var response = await _registry.GetVersionAsync(Form.SurveyVersionId.Value);
                if (response.IsFound)
                {
                    var sm = new SurveyManager(response.Item.Survey);

                    //Clone Finished Survey
                    var clonedSurvey = sm.CloneSurvey().ToREST();

                    clonedSurvey.IsFinalized = true;
                    clonedSurvey.IsLocked = false;

                    //Add action to PendingActions
                    var action = new PendingAction()
                    {
                        DateCreated = DateTime.UtcNow,
                        Type = PendingActionType.UpdateSurvey,
                        Payload = JsonConvert.SerializeObject(clonedSurvey),
                    };
                    await _executor.AppendAsync(action);

                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }

        }
    }
}
