/*
 * Keeps a survey's question tree, where root questions each hold nested sub-questions, and lets
 * callers search, edit and walk it. Lookups go through Find, a depth-first pass over the tree in
 * display order, so a question is located by Id wherever it sits. Structural edits copy the
 * affected list, change it and assign it back to the parent or the survey. Most of them then
 * renumber the whole tree so that QuestionNumber and NumberForDisplay match the new positions.
 * Next first follows a matched conditional rule, and otherwise walks the tree: into children, then
 * to later siblings, then up through parents to the next root. All methods share the one survey
 * held by the manager and change its question objects in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Footprints.Core.Surveys;
using Footprints.Payload;
using Footprints.Payload.REST;
using Question = Footprints.Payload.Question;
using QuestionHeadline = Footprints.Payload.QuestionHeadline;
using Survey = Footprints.Payload.Survey;

namespace Footprints.Core.Surveys
{
    /// <summary>
    /// Enumerating the manager yields every question in depth-first pre-order: each root, then all
    /// of its descendants, before the next root. For roots A (with children A1 and A2) and B, the
    /// order is A, A1, A2, B.
    /// </summary>
    public class SurveyManager:IEnumerable<Question>
    {
        /// <summary>
        /// The live survey. Every method reads its Questions tree, and edits replace collections on
        /// it or on its questions.
        /// </summary>
        Survey _survey;

        public SurveyManager(global::Footprints.Payload.Survey survey)
        {
            _survey = survey;

            // Numbers the tree at once, so QuestionNumber and NumberForDisplay are set before any
            // navigation.
            OrderQuestions ();
        }

        /// <summary>
        /// Linear search in enumeration order that returns the first question with the Id at any
        /// depth, or null. Most other methods use it to reach parents, so each such step may walk
        /// the whole tree.
        /// </summary>
        public Question Find(Guid id)
        {
            foreach(var q in this)
            {
                if(q.Id==id)
                {
                    return q;
                }
            }

            return null;
        }

        /// <summary>
        /// Appends child as the last sub-question of parent, makes its Level one deeper than the
        /// parent's, then renumbers. Both arguments must be non-null. The parent is returned, not
        /// the child.
        /// </summary>
        public Question AddSubQuestion(Question parent, Question child)
        {
            if(parent==null)
            {
                throw new ArgumentNullException ();
            }

            if(child==null)
            {
                throw new ArgumentNullException ();
            }

            //add question to sub questions
            var subQuestions = parent.SubQuestions.ToList();

            //set question as sub question
            child.ParentId = parent.Id;
            child.Level = parent.Level + 1;

            subQuestions.Add (child);

            // Only assigning the copied list back makes the change visible, because ToList left
            // the original collection untouched.
            parent.SubQuestions = subQuestions;

            OrderQuestions ();

            return parent;
        }

        /// <summary>
        /// Places question directly after the question with the given id, in that target's own
        /// list, whether nested or root, then renumbers. Returns the moved question. Returns null
        /// if the target is missing, the move is refused, or the target is not in its parent's list
        /// or the root list.
        /// </summary>
        public Question MoveAfter(Guid id, Question question)
        {
            var q = Find (id);
            if(q == null)
            {
                return null;
            }

            // A question can't be moved relative to itself, and can't be moved beside its own
            // child. The check covers the direct parent and all deeper ancestors.
            if (question == null || question.Id == id || question.Id == q.ParentId || IsAncestor (question.Id, q))
            {
                return null;
            }

            //locate and remove existing
            //find child
            if(q.ParentId.HasValue)
            {
                var parent = Find (q.ParentId.Value);

                if(parent.SubQuestions.Any(c => c.Id == id))
                {
                    // The moved question is removed from its current place before the target's
                    // index is read, so the removal can't shift that index. For siblings [A, B,
                    // C], moving A after C: removing A gives [B, C], C sits at index 1, and A is
                    // inserted at 2, giving [B, C, A].
                    Delete (question.Id);
                    //insert after
                    var subQuestions = parent.SubQuestions.ToList ();
                    var idx = subQuestions.FindIndex (c => c.Id == id);
                    // Taking the target's parent makes the moved question a sibling of the target.
                    question.ParentId = parent.Id;
                    subQuestions.Insert (idx + 1, question);

                    parent.SubQuestions = subQuestions;
                    // Renumbering gives the moved question and its descendants numbers for their
                    // new place.
                    OrderQuestions ();
                  
                    return question;
                }
            }
            else 
            {
                //look at question list
                if(_survey.Questions.Any(c => c.Id == id))
                {
                    // Removed first for the same reason as in the nested branch. If question is
                    // not in the tree, Delete does nothing.
                    Delete (question.Id);

                    var qs = _survey.Questions.ToList ();
                    var idx = qs.FindIndex (c => c.Id == id);
                    // Clearing ParentId makes it a root question, so later navigation treats it as
                    // one.
                    question.ParentId = null;
                    qs.Insert (idx + 1, question);
                    _survey.Questions = qs;
                    OrderQuestions ();
                    return question;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks up from q through each ParentId via Find and reports whether ancestorId appears on
        /// that chain. With q under P under G, asking for G first checks q's parent P, then moves
        /// to P and finds G. Returns false at a root, or when a parent Id resolves to nothing.
        /// </summary>
        private bool IsAncestor(Guid ancestorId, Question q)
        {
            var p = q;
            while (p != null && p.ParentId.HasValue)
            {
                if (p.ParentId.Value == ancestorId)
                {
                    return true;
                }
                p = Find (p.ParentId.Value);
            }
            return false;
        }

        /// <summary>
        /// Mirror of MoveAfter that inserts the question at the target's own index, so the target
        /// moves one place later. It refuses the same cases and returns null in the same ways.
        /// </summary>
        public Question MoveBefore(Guid id, Question question)
        {
            var q = Find (id);
            if(q == null)
            {
                return null;
            }

            if (question == null || question.Id == id || question.Id == q.ParentId || IsAncestor (question.Id, q))
            {
                return null;
            }

            //locate and remove existing
            //find child
            if(q.ParentId.HasValue)
            {
                var parent = Find (q.ParentId.Value);

                if(parent.SubQuestions.Any(c => c.Id == id))
                {
                    // Removal comes before reading the index, as in MoveAfter.
                    Delete (question.Id);
                    //insert before
                    var subQuestions = parent.SubQuestions.ToList ();
                    var idx = subQuestions.FindIndex (c => c.Id == id);
                    question.ParentId = parent.Id;
                    // This inserts at idx, directly before the target. For example, with target
                    // at index 2 the moved question goes to index 2 and the target shifts to
                    // index 3.
                    subQuestions.Insert (idx, question);

                    parent.SubQuestions = subQuestions;
                    OrderQuestions ();

                    return question;
                }
            }
            else 
            {
                //look at question list
                if(_survey.Questions.Any(c => c.Id == id))
                {
                    Delete (question.Id);

                    var qs = _survey.Questions.ToList ();
                    var idx = qs.FindIndex (c => c.Id == id);
                    question.ParentId = null;
                    // Inserted at the target's index. For roots [A, B, C], moving C before A:
                    // removing C gives [A, B], A is at 0, and the result is [C, A, B].
                    qs.Insert (idx, question);
                    _survey.Questions = qs;
                    OrderQuestions ();
                    return question;
                }
            }

            return null;
        }

		/// <summary>
		/// Removes the question with this Id from its parent's sub-questions or from the root list,
		/// taking its whole subtree with it, then renumbers. Returns the removed question, or null
		/// when no question has the Id.
		/// </summary>
		public Question Delete(Guid id)
		{
            var q = Find (id);
            if(q == null)
            {
                return null;
            }

            //find item location
            //find child
            if(q.ParentId.HasValue)
            {
                var parent = Find (q.ParentId.Value);

                // Filtering by Id and then calling ToArray builds a new collection before it is
                // assigned back.
                var subQuestions = parent.SubQuestions.Where(x => x.Id != q.Id);

                parent.SubQuestions = subQuestions.ToArray ();

                OrderQuestions ();
                
                return q;
            }
            else 
            {
                //look in question list
                var qs = _survey.Questions.Where(x => x.Id != q.Id);

                _survey.Questions = qs.ToArray ();

                OrderQuestions ();

                return q;
            }
		}

        /// <summary>
        /// Appends question as the last root question and renumbers. Its ParentId is left as given.
        /// </summary>
        public Question AddEnd(Question question)
        {
            if(question==null)
            {
                throw new ArgumentNullException ();
            }

            var qs = _survey.Questions.ToList ();
            qs.Add (question);
            _survey.Questions = qs;

            OrderQuestions ();

            return question;
        }

        /// <summary>
        /// Replaces, by Id, the stored entry in the list that question.ParentId selects: the
        /// parent's sub-questions or the root list. When no entry has that Id, nothing is replaced,
        /// yet the argument is still returned. No renumbering runs, so the replacement keeps
        /// whatever numbers it carries.
        /// </summary>
        public Question Update(Question question)
        {
            if(question==null)
            {
                throw new ArgumentNullException ();
            }

            // The root list is copied up front and assigned back at the end in both branches. In
            // the nested branch it is reassigned unchanged.
            var qs = _survey.Questions.ToList ();

            //find item location
            //find child
            if(question.ParentId.HasValue)
            {
                var parent = Find (question.ParentId.Value);

                var subQuestions = parent.SubQuestions.ToList ();

                var idx = subQuestions.FindIndex (c => c.Id == question.Id);

                if(idx >= 0 && idx < subQuestions.Count())
                {
                    subQuestions [idx] = question;
                }

                parent.SubQuestions = subQuestions;
            }
            else 
            {
                //look at question list
                var idx = qs.FindIndex (c => c.Id == question.Id);

                if(idx >= 0 && idx < qs.Count())
                {
                    qs [idx] = question;
                }
            }

            _survey.Questions = qs;

            return question;
        }

        /// <summary>
        /// Chooses the question to show after question. A matching conditional rule wins. Otherwise
        /// the walk goes into the first sub-question, then to the next sibling at each level
        /// upward, then to the next root. Returns null after the last question or for a null
        /// question.
        /// </summary>
        public Question Next(Question question, Answer answer = null,
            QuestionHeadline headline = null, Segment segment = null)
        {
            if(question==null)
            {
                return null;
            }

            //solve condition
            var condNext = GetConditionalNext (question, answer);

            if(condNext!=null)
            {
                return condNext;
            }
            else
            {
                //find if we have any subs
                if(question.SubQuestions.Any())
                {
                    // Children come before siblings, which matches the depth-first order of
                    // enumeration.
                    return question.SubQuestions.First ();
                }

                //look at the parent
                var qq = question;
                var i = -1;
                while(qq.ParentId.HasValue)
                {
                    var parent = Find (qq.ParentId.Value);

                    var subs = parent.SubQuestions.ToList ();
                    // Position of the current question among its siblings. A later sibling, if
                    // there is one, is next.
                    i = subs.IndexOf (qq);

                    //try to locate next one
                    if (i < subs.Count () - 1)
                    {
                        return subs [i + 1];
                    }
                    else
                    {
                        //keep last one
                        qq = parent;

                        //detect if is the last headline
                        if(headline!=null)
                        {
                            var hs = parent.Headlines.ToList ();
                            // Returns the parent again unless the given headline is its last one.
                            // For a parent with three headlines, a headline at index 1 gives 1,
                            // not 2, so the parent is returned. A headline found nowhere gives -1
                            // and also returns the parent, unless the parent has no headlines.
                            if(hs.FindLastIndex(h => h.Id == headline.Id) != (parent.Headlines.Count () - 1))
                            {
                                //there are headlines pending to be reported
                                return parent;
                            }
                        }

                        //detect if it is a gps collection
                        if(segment!=null && parent.QuestionTypeId == (int)QuestionType.Location)
                        {
                            // When a segment is given, a Location parent is returned again instead
                            // of moving on.
                            return parent;
                        }
                    }
                }

                //look at end of root list
                var qs = _survey.Questions.ToList ();
                // qq is now the starting question's root ancestor. The root after it is next, or
                // null after the last root.
                i = qs.IndexOf (qq);

                if(i < qs.Count () - 1)
                {
                    return qs[i + 1];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Steps back one place: to the previous sibling, or to the parent for a first child. For a
        /// root, it returns the previous root, or null for the first root. The previous sibling
        /// itself is returned, not its last descendant.
        /// </summary>
        public Question Previous(Question question)
        {
            if (question == null)
            {
                return null;
            }
            else
            {
                if (!question.ParentId.HasValue)
                {
                    var rootList = _survey.Questions.ToList ();
                    //first look at root
                    var i = rootList.IndexOf (question);
                    if (i > 0)
                    {
                        return rootList [i - 1];
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    //look at parent next
                    var parent = Find (question.ParentId.Value);

                    var subs = parent.SubQuestions.ToList ();

                    var i = subs.IndexOf (question);

                    if (i > 0)
                    {
                        return subs [i - 1];
                    }
                    else
                    {
                        //return parent
                        return parent;
                    }
                }
            }
        }

		/// <summary>
		/// Reports whether the tree walk has anywhere to go, following the same path as Next but
		/// ignoring conditional rules, headlines and segments. question must be non-null.
		/// </summary>
		public bool HasNext(Question question)
		{
            //find if we have any subs
            if(question.SubQuestions.Any())
            {
                return true;
            }

            //look at the parent
            var qq = question;
            var i = -1;
            while(qq.ParentId.HasValue)
            {
                var parent = Find (qq.ParentId.Value);

                var subs = parent.SubQuestions.ToList ();
                i = subs.IndexOf (qq);

                //try to locate next one
                if (i < subs.Count () - 1)
                {
                    return true;
                }

                qq = parent;
            }

            //look at end of root list
            var qs = _survey.Questions.ToList ();
            i = qs.IndexOf (qq);

            // i >= 0 keeps a question missing from the root list from counting as having a next
            // one.
            return (i >= 0 && i < qs.Count () - 1);            
		}

        /// <summary>
        /// Any nested question can at least go back to its parent, while a root needs a root before
        /// it. question must be non-null.
        /// </summary>
        public bool HasPrevious(Question question)
        {
            if(question.ParentId.HasValue)
            {
                return true;
            }

            var qs = _survey.Questions.ToList ();
            return qs.IndexOf (question) > 0;
        }

        /// <summary>
        /// Finds the conditional rule that applies to answer, or null when there are no rules or no
        /// answer. The passes run in order, and each later match overwrites any earlier one:
        /// numeric comparisons, then boolean, then all-choices rules, then single-choice rules. So
        /// a single-choice match beats everything, and among numeric rules the last match wins.
        /// </summary>
        QuestionConditionalNavigation GetConditionNavigation(Question question, Answer answer)
        {
            QuestionConditionalNavigation solveCondition = null;

            if(question.ConditionalNavigations.Any() && answer !=null)
            {
                var isBoolean = question.QuestionTypeId == (int)QuestionType.Boolean;

                //solve conditions
                //detect numerical types
                if(answer.IntValue.HasValue)
                {
                    // Every numeric rule is tested, not just the first. With IntValue 5 and rules
                    // "> 3" then "< 10", both match and "< 10" is kept.
                    foreach(var cond in question.ConditionalNavigations.Where(c => c.NumericalValue.HasValue && c.Operator.HasValue))
                    {
                        switch(cond.Operator.Value)
                        {
                            case ConditionBinaryOperator.Equal:
                                if(answer.IntValue.Value == cond.NumericalValue.Value )
                                {
                                    solveCondition = cond;
                                }
                                break;
                            case ConditionBinaryOperator.NotEqual:
                                if(answer.IntValue.Value != cond.NumericalValue.Value)
                                {
                                    solveCondition = cond;
                                }
                                break;
                            case ConditionBinaryOperator.GreaterThan:
                                if(answer.IntValue.Value > cond.NumericalValue.Value)
                                {
                                    solveCondition = cond;
                                }
                                break;
                            case ConditionBinaryOperator.GreaterThanOrEqual:
                                if(answer.IntValue.Value >= cond.NumericalValue.Value)
                                {
                                    solveCondition = cond;
                                }
                                break;
                            case ConditionBinaryOperator.LessThan:
                                if(answer.IntValue.Value < cond.NumericalValue.Value)
                                {
                                    solveCondition = cond;
                                }
                                break;
                            case ConditionBinaryOperator.LessThanOrEqual:
                                if(answer.IntValue.Value <= cond.NumericalValue.Value)
                                {
                                    solveCondition = cond;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Only Boolean questions use boolean rules. The first rule whose BooleanValue
                // equals the answer's replaces any numeric result.
                if(isBoolean && question.ConditionalNavigations.Any(c => {
                    return c.BooleanValue == answer.BooleanValue;
                }))
                {
                    solveCondition = question.ConditionalNavigations.First (c => {
                        return c.BooleanValue == answer.BooleanValue;
                    });
                }

                //find option solve
                if(answer.ChoiceValues != null && question.ConditionalNavigations.Any(c => {
                    if(c.Choices != null && c.Choices.Any())
                    {
                        // The condition matches only when every one of its choices is among the
                        // selected choices. An empty Choices list never matches.
                        return c.Choices.All(y => {
                            return answer.ChoiceValues.Select(z => z.ChoiceId).Contains(y);
                        });
                    }
                    return false;
                }))
                {
                    solveCondition = question.ConditionalNavigations.First (c => {
                        if(c.Choices != null && c.Choices.Any())
                        {
                            return c.Choices.All(y => {
                                return answer.ChoiceValues.Select(z => z.ChoiceId).Contains(y);
                            });
                        }
                        return false;
                    });
                }

                // A single-choice rule matches when its ChoiceId is among the selected choices.
                // The first such rule is the final result.
                if(answer.ChoiceValues != null && question.ConditionalNavigations.Any(c => {
                    return c.ChoiceId.HasValue && answer.ChoiceValues.Select(z => z.ChoiceId).Contains(c.ChoiceId.Value);
                }))
                {
                    solveCondition = question.ConditionalNavigations.First (c => {
                        return c.ChoiceId.HasValue && answer.ChoiceValues.Select(z => z.ChoiceId).Contains(c.ChoiceId.Value);
                    });
                }
            }

            return solveCondition;
        }

        /// <summary>
        /// Turns the matched rule into a question by looking up the first Id in its Navigation with
        /// Find. Returns null when there is no rule, its Navigation is empty, or the Id is not in
        /// the tree, so Next falls back to the tree walk.
        /// </summary>
        Question GetConditionalNext(Question question, Answer answer)
        {
            var solveCondition = GetConditionNavigation (question, answer);

            if(solveCondition!=null)
            {
                //look if next is correct
                if(solveCondition.Navigation.Any())
                {
                    var next = Find (solveCondition.Navigation.First ());

                    if(next!=null)
                    {
                        return next;
                    }
                }
            }

            return null;
        }

        //collect questions down the path followed
        public Guid[] GetConditionPathQuestions(Question question, Answer answer)
        {
            var solveCondition = GetConditionNavigation (question, answer);

            if(solveCondition!=null)
            {
                //look if next is correct
                if(solveCondition.Navigation.Any())
                {
                    // GetConditionalNext uses only the first entry, but this returns every Id on
                    // the rule's path.
                    return solveCondition.Navigation.ToArray();
                }
            }

            // No rule, or an empty path, gives an empty array rather than null.
            return new Guid[]{};
        }

        //search next question from the root of the tree
        public Question NextRoot(Question question)
        {
            if (question == null)
            {
                return null;
            }
            else
            {
                //search the root
                var pq = question;
                // Climbs to the root-level ancestor, so the result skips every remaining question
                // in this subtree.
                while (pq.ParentId.HasValue)
                {
                    pq = Find (pq.ParentId.Value);
                }
                //keep question root
                var qs = _survey.Questions.ToList ();
                var i = qs.FindIndex (c => c.Id == pq.Id);

                // Returns null when that root is the last one or is not found, in which case i is
                // -1.
                if (i >= 0 && i < qs.Count() - 1)
                {
                    return qs [i + 1];
                }
            }
            return null;
        }

        //search the previous question from the root of the tree
        public Question PreviousRoot(Question question)
        {
            if (question == null)
            {
                // With no question, the last root question is returned, so going back from nothing
                // starts at the end.
                return _survey.Questions.LastOrDefault ();
            }
            else
            {
                //search the root
                var pq = question;
                while (pq.ParentId.HasValue)
                {
                    pq = Find (pq.ParentId.Value);
                }
                //keep question root
                var qs = _survey.Questions.ToList ();
                var i = qs.FindIndex (c => c.Id == pq.Id);

                // The first root has no previous root, so it gives null.
                if (i > 0)
                {
                    return qs [i - 1];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first headline with this Id, searching questions in enumeration order and
        /// skipping questions whose Headlines is null. Returns null when none matches.
        /// </summary>
        public QuestionHeadline SearchHeadline(Guid id)
        {
            foreach(var q in this)
            {
                if(q.Headlines != null)
                {
                    foreach(var h in q.Headlines)
                    {
                        if(h.Id == id)
                        {
                            return h;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lazily yields every descendant of q, each child followed by its own descendants,
        /// recursing once per level.
        /// </summary>
        IEnumerable<Question> Enumerator(Question q)
        {
            foreach(var sq in q.SubQuestions)
            {
                yield return sq;
                foreach(var sqd in Enumerator(sq))
                {
                    yield return sqd;
                }
            }
        }

        #region IEnumerable implementation

        /// <summary>
        /// Walks the live tree lazily, reading each collection only when the walk reaches that
        /// level.
        /// </summary>
        public IEnumerator<Question> GetEnumerator ()
        {
            foreach(var q in _survey.Questions)
            {
                yield return q;
                foreach(var qs in Enumerator(q))
                {
                    yield return qs;
                }
            }
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator ()
        {
            return GetEnumerator ();
        }

        #endregion

        /// <summary>
        /// Returns the result of Copy on the managed survey. This is the only member that exposes
        /// the Survey object.
        /// </summary>
        public Survey CloneSurvey()
        {
            return _survey.Copy<Survey> ();
        }

        #region ordering

        /// <summary>
        /// Renumbers the whole tree from the roots, starting with an empty display prefix.
        /// </summary>
        void OrderQuestions()
        {
            _survey.Questions = OrderQuestions (0, "", _survey.Questions);
        }

        /// <summary>
        /// Assigns each question in the list its QuestionNumber and NumberForDisplay, recurses into
        /// its sub-questions with those as prefixes, and returns the same list it was given.
        /// Display numbers are dotted paths: the second child of the third root is 3.2, and that
        /// child's first child is 3.2.1.
        /// </summary>
        IEnumerable<Question> OrderQuestions(int prefix, string displayPrefix, IEnumerable<Question> questionList)
        {
            var c = 1;
            // At the root level the prefix is 0, so numbers simply count 1, 2, 3.
            var qNumber = 1;
            if(prefix > 0)
            {
                // Nested numbers are the parent's number with the 1-based position appended as
                // digits, starting from the first child. For example, parent 3 gives 31, 32, and
                // so on. Child 10 of parent 3 is 40, so these numbers stop being unique once a
                // list passes nine items; they only order siblings, which they still do. Past
                // int's range, nine or so levels deep, the digits do not parse and the children
                // are numbered from 0, still in order.
                int.TryParse (prefix.ToString() + c.ToString (), out qNumber);
            }
            foreach(var q in questionList)
            {
                q.QuestionNumber = qNumber;
                q.NumberForDisplay = displayPrefix + (displayPrefix.Length > 0?".":"") + c.ToString ();
                // Sub-questions are numbered from the numbers this question has just received, so
                // one depth-first pass renumbers the whole tree.
                q.SubQuestions = OrderQuestions (q.QuestionNumber, q.NumberForDisplay, q.SubQuestions);
                qNumber++;
                c++;
            }

            return questionList;
        }

        #endregion
    }
}
