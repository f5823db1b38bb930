/*
 * Keeps questions in a list keyed by their Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Footprints.Payload
{

    public class QuestionBankCollection
    {
        public List<Question> Questions { get; set; }

        public QuestionBankCollection()
        {
            Questions = new List<Question>();
        }


        /// <summary>
        /// A question whose Id is already present is merged through its Update method; otherwise
        /// the passed question is appended.
        /// </summary>
        public void AddOrUpdate(Question p)
        {
            var c = Questions.FirstOrDefault(x => x.Id == p.Id);

            if (c != null)
            {
                c.Update(p);
            }
            else
            {
                Questions.Add(p);
            }
        }

        public DateTime DateCreated { get; set; }
    }
}
