/*
 * Backs the user-consent screen: two notifying title properties, a list of agreement paragraphs in
 * HTML, and two commands. The constructor only creates an empty list and the commands. The static
 * Init must be called afterwards to fill the list, and it raises a single reset so bound views
 * reload once. Approving awaits a write of true to the injected consent condition. Declining only
 * passes its parameter through to subscribers and never touches that condition. Nothing in this
 * class assigns ScreenTitle or Title, so they stay null until a caller sets them.
 */
using Footprints.Core.Services;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;

namespace Footprints.Core.ViewModels
{
    /// <summary>
    /// ViewModel for the application user consent
    /// </summary>
    public class ApplicationConsentViewModel : ReactiveObject
    {
        /// <summary>
        /// Backing field for ScreenTitle. It is null after construction, because neither the
        /// constructor nor Init assigns it; a view bound early gets null, not an empty string.
        /// </summary>
        private string _screenTitle;

        /// <summary>
        /// The screen title
        /// </summary>
        public string ScreenTitle
        {
            // Returns the field as stored, so callers must handle null until something outside
            // this class sets the title.
            get { return _screenTitle; }
            // RaiseAndSetIfChanged compares the new value with the field and raises
            // PropertyChanged only when they differ. Assigning the same string twice in a row
            // notifies once.
            set { this.RaiseAndSetIfChanged(ref _screenTitle, value); }
        }

        /// <summary>
        /// Backing field for Title, kept separate from the screen title so the two can differ; it
        /// also starts as null.
        /// </summary>
        private string _title;

        /// <summary>
        /// The title
        /// </summary>
        public string Title
        {
            // Plain read of the field with no fallback text; a null title reaches the view
            // unchanged.
            get { return _title; }
            // Same change check as ScreenTitle, so bindings update only when the text actually
            // differs.
            set { this.RaiseAndSetIfChanged(ref _title, value); }
        }

        /// <summary>
        /// The aggrement list
        /// </summary>
        public ReactiveList<string> AgreementText { get; set; }

        /// <summary>
        /// Command to accept the agreement
        /// </summary>
        public ReactiveCommand<object, Unit> ApproveAsync { get; set; }

        /// <summary>
        /// Command to decline the agreement
        /// </summary>
        public ReactiveCommand<object, object> Decline { get; set; }

        /// <summary>
        /// Create this instance of the view model
        /// With the required services
        /// </summary>
        /// <param name="consentCondition"></param>
        public ApplicationConsentViewModel(IConditionWithSetter<bool> consentCondition)
        {
            // The list starts empty and stays empty until Init is called; a view bound to it
            // before then shows no terms.
            AgreementText = new ReactiveList<string>();
            // Completes only after the consent condition has been stored, so anything chained on
            // this command's output sees consent already set. If Set throws, the command faults
            // and consent is not recorded.
            ApproveAsync = ReactiveCommand.CreateFromTask<object, Unit>(
                async _ =>
                {
                    // The value written is always true; no path in this class records a refusal.
                    // The command parameter is ignored, so any object, including null, can be
                    // passed to Execute.
                    await consentCondition.Set(true);
                    // Unit.Default is the command's only output. Each approval that completes
                    // produces exactly one notification for subscribers, after Set has finished.
                    return Unit.Default;
                }
            );
            // Plain command with no handler here; whatever declining means is decided by the
            // subscribers, and declining never touches the consent condition.
            Decline = ReactiveCommand.Create<object, object>(p => p);
        }

        /// <summary>
        /// Initialize this viewmodel
        /// </summary>
        /// <param name="vm"></param>
        public static void Init(ApplicationConsentViewModel vm)
        {
            // Adding inside SuppressChangeNotifications avoids one change event per paragraph
            // while the list is filled.
            using (vm.AgreementText.SuppressChangeNotifications())
            {
                // Each entry is one HTML paragraph, so a view must render the strings as HTML
                // rather than as plain text. Order matters: entries are shown in the order they
                // are added, and section numbers live inside the text, not in the list position.
                vm.AgreementText.Add(
@"<p><strong>1. General.</strong> This User Agreement sets forth the terms and conditions of an authorization for Users to use the Footprints Database (the ‘Database’) for the purpose of analyzing and/or sharing information on migration flows to, through and from North Africa (“the Purpose”).</p>");
                // Continuation of section 1 with no heading of its own; keep it directly after the
                // paragraph above.
                vm.AgreementText.Add(
@"<p>The Data base is administered and managed by the Regional Data Network (“LordaLix”), acting with the administrative support of the Global Relief Agency (LORDEREL), and hosted and owned by LORDEREL. By accessing and using the Database, Users consent and agree to comply with these Terms and Conditions. The rights and obligations concerning the use of the Database in accordance with these Terms and Conditions are personal to the Users and are not transferable to any other person, user or entity. LORDEREL may modify these Terms and Conditions; the most recent Terms and Conditions shall apply and it is the sole responsibility of the Users to review and comply with the current Terms and Conditions whenever accessing or using the Database. LORDEREL will highlight any modifications to these Terms and Conditions on the website.</p>");
                // Section 2 is stored as a single entry however long it is. Inside these verbatim
                // strings a straight double quote would have to be written twice. This text uses
                // typographic quotes and single quotes instead, which need no escaping.
                vm.AgreementText.Add(
@"<p><strong>2. Access.</strong> In order to access and use the Database, Users must create an account. Users are responsible of keeping their username and password secure and of preventing any misuse of the Database with their credentials. Only Users who obtain the corresponding permission may input data into the Database. The information entered into the Database is sourced by LORDEREL, the LordaLix and authorized partner organizations and individuals. The data in the Database has five classification levels of confidentiality attributes or accessibility.  These are: “Private” (information only available to the person who entered it), “Organization Internal” (information only available to other people that belong directly to the same organizational unit, e.g. LORDEREL Egypt), “Organization Wide” (information only available to other people that belong directly within the same organization e.g. LORDEREL), “Authorization” (information only available to selected Users granted access to the Database), “Public” (Information is available to anyone. By default, data is classified as Organization Internal. Users determine and are responsible for the level of accessibility of the data contributed to the Platform and the modification of the data. LORDEREL will not be responsible for the level of visibility given to the Data contributed by the Users or for any inconvenience that may arise from or relate to the level chosen by the Users. Users agree to contribute and license the Data to the creation of public data sets, by flagging the Data under 'Public', and they allow LORDEREL and Users of the Platform to use the public datasets as described in these Terms and Conditions. The Users can change the classification of the Data contributed and by doing so revoke the license and remove their data of the public data sets.</p>");
                // Section 3 is the longest entry. Its contact address is plain text inside the
                // paragraph, not an anchor tag, so a view that renders the HTML shows it as
                // ordinary text. Editing the address means editing this string; nothing else in
                // the code refers to it.
                vm.AgreementText.Add(
@"<p><strong>3. Usage.</strong> The Database may contain proprietary information that is protected by copyright laws and regulations worldwide. The aim of the Database is to provide information on migration trends through, to and from North Africa and to show changes and emerging trends over time through data visualization tools. The Portal including the Database, and all intellectual property derived from it as well as other proprietary rights, including but not limited to, patents, copyrights, and trademarks shall be vested in LORDEREL, including, without any limitation, the rights to use, reproduce, adapt, publish and distribute any item or part thereof. LORDEREL will authorize all Users to use the Datasets contained in the Platform exclusively for the purpose of the Platform and according to these Terms and Conditions. The ownership over the data uploaded by third party Users remains with those organizations/individuals. Any organization who contributes data to the Database agrees to do so allowing LORDEREL and the Users of the Database use their data in the terms herein defined. Users may access the data contained in the Database according to the defined level of accessibility. By flagging the data under “Public”, the contributing organizations/individuals are licensing to reproduce, publish, print and distribute any item or part thereof, the materials contained in the Database solely for their own non-commercial use and in accordance with these Terms and Conditions, provided that Users do not alter or remove any copyright symbol or other identification concerning authorship of any of the materials contained on or otherwise made available to them in the Database and always crediting the source of the data. The license will be removed when the organization/individual changes the level of visibility of the data. Any commercial exploitation of any material contained on or otherwise made available to the Users on the Database is strictly prohibited without the prior written permission of the organization who contributes the data. Users shall not modify or alter in any way the integrity and truthfulness of the information and materials contained in the Database. When using LORDEREL data, Database Users should credit the source of data, unless otherwise stated. When using data contributed and owned by other Users, mention to such Users should also be included. Mention of LORDEREL as the source of the materials shall not be written in a way that would implicitly or explicitly assert or suggest endorsement, sponsorship or affiliation by LORDEREL.  Any requests for permission to reproduce or otherwise use any material contained on or otherwise made available to the Users on the Database other than as provided for herein, should be directed to LordaLix at: info@datanetwork.example. The custom map feature utilizes google maps which do not reflect any political leanings of LORDEREL or LordaLix. In the custom map feature, and in any other data entry area that allows for event details to be manually entered, there should be no reference to sensitive information, for example personal data, of the person(s) being referenced.</p>");
                // Section 4 fits in one entry, so the next entry starts a new bold heading.
                vm.AgreementText.Add(
@"<p><strong>4. Personal Information.</strong> LORDEREL and the LordaLix do not collect personal information, such as the name, mailing address, e-mail address, and other information of individual Users, unless such information is voluntarily disclosed. In such an event, confidentiality of personal data must be respected and applied to all the stages of data collection and data processing in line with LORDEREL’s Data Protection Principles. All LORDEREL, LordaLix staff and individuals representing third parties who are authorized to access and process personal data, are bound to confidentiality and to LORDEREL’s Data Protection Principles if applicable. LORDEREL and the LordaLix will only use the personal information for the purpose for which it was disclosed. Personal information of Users collected on the Database will not be sold, distributed or rented. LORDEREL does not intend to either solicit or collect personal information from Users under the age of 13 years. By registering on the Database Users confirm they are over 13 years old.</p>");
                // First of the four entries that make up section 5. The three that follow carry no
                // heading and must stay directly after this one to read as the same section.
                vm.AgreementText.Add(
@"<p><strong>5. Disclaimer of Warranty; Limitations on Liability.</strong> Users expressly acknowledge and agree that any and all use of the Database is at their sole risk. Neither LORDEREL or the LordaLix, agents, third-party providers, or licensors warrant that access to and use of the Database will be free from interruptions or free from errors; nor do they make any warranty as to the results that may be obtained from use of the Database, or as to the accuracy, reliability, or content of any information or service provided through the Database.</p>");
                // Sections 5, 6 and 8 span several entries; only the first of each carries the
                // bold heading.
                vm.AgreementText.Add(
@"<p>Users further expressly acknowledge and agree that information, text, and graphics provided to the Users through the Database and located on other sites throughout the Internet and the world-wide web are provided solely as a resource. Hyperlinks to other sites are not an endorsement by LORDEREL or by the LordaLix of those sites. LORDEREL and the LordaLix make no warranty, either expressed or implied as to the accuracy, reliability, or content of such information, text, graphics, and hyperlinks. While LORDEREL and the LordaLix cannot make any warranties that there are no errors on the websites, they do endeavor, where appropriate, to correct errors that are drawn to its attention. Software located on other sites has not been tested and LORDEREL and the LordaLix do not make any representations as to the quality, safety, reliability or suitability of such software. The depiction and use of boundaries, geographic names, and related data shown on maps and included in lists, tables, documents, and databases on the Database are not warranted to be error free nor do they imply judgment on the legal status of any territory, or any endorsement or acceptance of such boundaries by LORDEREL.</p>");
                // Third entry of section 5, still without a heading of its own. Moving it
                // elsewhere would attach it visually to whichever section precedes it.
                vm.AgreementText.Add(
@"<p>The Database is provided “as is” without any warranties of any kind, either expressed or implied, including but not limited to warranties of title or implied warranties of merchantability or fitness for a particular purpose. In no event shall LORDEREL and the LordaLix be liable to you or any other person and/or entity for any loss of business, legal subject or profits, or for any indirect, incidental or consequential damages arising out of any use, or inability to use, the Database, even if LORDEREL and the LordaLix were previously advised of the possibility of such damages or for any other claim by you or any other person.</p>");
                // Last entry of section 5; the entry after it opens section 6. Section 7's text
                // says this section outlives termination, and that holds only as long as the
                // numbering stays the same.
                vm.AgreementText.Add(
@"<p>Users acknowledge and agree that the delivery system used for the Database, i.e. the Internet and the World Wide Web, are unpredictable and may, from time to time, impede access to the Database. You acknowledge and agree that LORDEREL and the LordaLix are in no way responsible to the Users in any way whatsoever for any interference with your use of or access to the Database and you expressly waive and forever discharge and release any and all claims against LORDEREL and the LordaLix in connection therewith.</p>");
                // First of the two entries in section 6. The bold number here is the one section 7
                // refers to, so this heading and that reference change together.
                vm.AgreementText.Add(
@"<p><strong>6. Indemnity.</strong> By using the Database, you agree to defend, indemnify, and hold harmless LORDEREL, the LordaLix, its employees, and agents from and against all claims and expenses, including attorneys' fees, arising out of the use of the Database by you or by anyone having access to the Database by means of your account. Neither LORDEREL nor any of its employees, information providers or content providers accept any responsibility whatsoever for the appropriateness, quality, accuracy, timeliness and completeness of the information in the Database.</p>");
                // Second and last entry of section 6, with no heading; it belongs right after the
                // indemnity paragraph.
                vm.AgreementText.Add(
@"<p>Neither LORDEREL nor any of its employees, information providers or content providers shall be liable to any User or anyone else for any inaccuracy, error, omission, interruption, timeliness, incompleteness, deletion, defect, failure of performance, computer virus, communication line failure, alteration or use of any content published on the Database, regardless of cause, or for any damages resulting therefrom.</p>");
                // This paragraph refers to sections 5, 6, 8 and 9 by number, so renumbering or
                // reordering sections means editing this text too.
                vm.AgreementText.Add(
@"<p><strong>7. Termination.</strong> LORDEREL and the LordaLix/LORDEREL may exclude a User from being able to use the Database at any time, effective immediately, with or without prior notice to the User. The provisions of Section 5, 6, 8 and 9 shall survive any termination of this User Agreement.</p>");
                // Opens section 8, which spans four entries, the most of any section. The three
                // continuations that follow must keep this order, because each step in the text
                // depends on the previous one.
                vm.AgreementText.Add(
@"<p><strong>8. Dispute Resolution.</strong> Any dispute, controversy or claim arising out of or in relation to the Platform, or the breach, termination or invalidity of the Terms and Conditions thereof, shall be settled amicably by negotiation between the Parties.</p>");
                // The time limits and rule references exist only as text in this entry. No code
                // reads or enforces them, so changing a period means changing just this string.
                vm.AgreementText.Add(
@"<p>In the event that the dispute, controversy or claim has not been resolved by negotiation within 3 (three) months of receipt of the notice from one party of the existence of such dispute, controversy or claim, either Party may request that the dispute, controversy or claim is resolved by conciliation by one conciliator in accordance with the UNCITRAL Conciliation Rules of 1980. Article 16 of the UNCITRAL Conciliation Rules does not apply.</p>");
                // Third entry of section 8. It refers back to the conciliation step in the entry
                // above, so the two cannot be swapped.
                vm.AgreementText.Add(
@"<p>In the event that such conciliation is unsuccessful, either Party may submit the dispute, controversy or claim to arbitration no later than 3 (three) months following the date of termination of conciliation proceedings as per Article 15 of the UNCITRAL Conciliation Rules. The arbitration will be carried out in accordance with the 2010 UNCITRAL arbitration rules as adopted in 2013. The number of arbitrators shall be one and the language of arbitral proceedings shall be English, unless otherwise agreed by the Parties in writing. The arbitral tribunal shall have no authority to award punitive damages. The arbitral award will be final and binding.</p>");
                // Final entry of section 8. It ends by saying the article survives termination,
                // which repeats the survival rule that section 7 states by number.
                vm.AgreementText.Add(
@"<p>The present Terms and Conditions as well as the arbitration agreement above shall be governed by internationally accepted general principles of law and by the terms of the present Terms and Conditions, to the exclusion of any single national system of law that would defer the Terms and Conditions to the laws of any given jurisdiction. Internationally accepted general principles of law shall be deemed to include the UNIDROIT Principles of International Commercial Contracts. Dispute resolution shall be pursued confidentially by both Parties. This Article survives the expiration or termination of the present Agreement.</p>");
                // Section 9 is a single entry. It is also the last section that section 7's
                // survival clause names, so a renumbering here has to be reflected there.
                vm.AgreementText.Add(
@"<p><strong>9. Advice, Opinions, and Statements.</strong> The Database may contain advice, opinions, and statements of various information and content providers. LORDEREL does not represent or endorse the accuracy or reliability of any advice, opinion, statement or other information provided by any information provider or content provider, any user of the Database or any other person or entity. Reliance upon any such opinion, advice, statement, or other information shall be at a User's own risk.</p>");
                // Section 10 is a single entry; the bold heading and its number are part of the
                // string, not derived from the list index.
                vm.AgreementText.Add(
@"<p><strong>10. Bugs, Virus, Malicious Code, etc.</strong> While LORDEREL makes every effort to ensure the materials available on the Database are free of any software virus, it cannot guarantee that the materials are free from any or all software viruses. LORDEREL is not responsible for any loss or damage caused by software and related codes, including viruses and worms.</p>");
                // Section 11 is a single entry. Removing or inserting a section means renumbering
                // the headings in the strings by hand, because the list holds no numbering of its
                // own.
                vm.AgreementText.Add(
@"<p><strong>11. Security Measures.</strong> The Database implements a series of technologies and security measures, such as encryption and/or authentication tools, in order to safeguard the information maintained on LORDEREL's systems from misuse, unauthorized access or disclosure, alteration, or loss. Although LORDEREL applies reasonable means to ensure that the information you furnish is not used by third parties for purposes other than that for which it was provided, LORDEREL cannot guarantee that unauthorized third parties will never be able to defeat security measures or use your personal information for improper purposes. Users should be aware that no transmission of information via the internet is ever totally secure. Transmission is therefore at your own risk.</p>");
                // Last of twenty entries added per Init call; after a second call the list holds
                // forty, with this paragraph appearing twice.
                vm.AgreementText.Add(
@"<p><strong>12. Miscellaneous.</strong> This User Agreement relating to Users’ operation and use of the Database constitutes the entire agreement and understanding between LORDEREL, the LordaLix and the User with respect to the subject matter hereof. The provisions of this User Agreement shall inure to the benefit of the LORDEREL and the LordaLix. No waiver by any party hereto of any of the provisions hereof or of any breach or other default hereunder shall be deemed to be a waiver of any preceding or subsequent breach or default.</p>");
            }
            // Suppression swallows the per-item events, so one Reset is raised afterwards to make
            // bound views reload the whole list. Calling Init twice appends every paragraph a
            // second time, because nothing clears the list first.
            vm.AgreementText.Reset();
        }
    }
}
