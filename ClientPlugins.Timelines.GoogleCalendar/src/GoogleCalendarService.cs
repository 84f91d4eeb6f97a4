/*
 * Reads a user's Google Calendar data with read-only access, keeping one OAuth token per timeline
 * key in a file store under the given path. Every public call authorizes again and builds a fresh
 * CalendarService, so the stored token is reused rather than the service object. Event queries
 * first load the calendar color definitions once and cache them in CalendarColors. Calendar list
 * entries are turned into unchecked list items that carry a WPF brush.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using System.Threading;

using System.Threading.Tasks;

using ClientPlugins.Timelines.GoogleCalendar.Wizard;

using Finkit.ManicTime.Shared.Helpers;

using Google.Apis.Auth.OAuth2;

using Google.Apis.Calendar.v3;

using Google.Apis.Calendar.v3.Data;

using Google.Apis.Services;

using Google.Apis.Util.Store;

using ManicTime.GoogleCalendar;

using System.Windows.Media;

using ColorDefinition = Google.Apis.Calendar.v3.Data.ColorDefinition;



namespace ClientPlugins.Timelines.GoogleCalendar

{

    public class GoogleCalendarService

    {

        private readonly FileDataStore _fileDataStore;

        private readonly string _clientSecret;

        private readonly string _clientId;

        private IDictionary<string, ColorDefinition> _calendarColors;

        /// <summary>
        /// Stays null until the first event query fills it. A non-null value assigned from outside
        /// stops that query from fetching colors.
        /// </summary>
        public IDictionary<string, ColorDefinition> CalendarColors

        {
            get { return _calendarColors; }
            set { _calendarColors = value; }
        }



        public GoogleCalendarService(string keyPath)

        {
            _clientSecret = @"YOUR_CLIENT_SECRET";

            _clientId = @"YOUR_CLIENT_ID";
            // The true argument makes keyPath a full path rather than one relative to the
            // application data folder.
            _fileDataStore = new FileDataStore(keyPath, true);

        }



        /// <summary>
        /// timelineKey is the user key in the data store, so each timeline keeps its own token. The
        /// first call may open a browser consent flow, and later calls reuse the stored token.
        /// </summary>
        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)

        {

            try

            {

                var clientSecrets = new ClientSecrets

                {

                    ClientId = _clientId,

                    ClientSecret = _clientSecret,

                };

                return await Google.Apis.Auth.OAuth2.GoogleWebAuthorizationBroker.AuthorizeAsync(

                    clientSecrets,

                    new[] { CalendarService.Scope.CalendarReadonly },

                    timelineKey,

                    cancellationToken,

                    _fileDataStore

                ).ConfigureAwait(false);

            }

            catch (System.ArgumentException)

            {

                // Only ArgumentException is replaced, and callers then see a plain Exception with
                // this fixed message. All other failures pass through unchanged.
                throw new System.Exception("Parameter Was wrong during call to GoogleWebAuthorizationBroker.AuthorizeAsync().");

            }

        }



        private async Task<CalendarService> CreateCalendarService(string timelineKey)

        {

            // Authorization started here cannot be cancelled by the caller.
            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);



            return new CalendarService(new BaseClientService.Initializer

            {
                HttpClientInitializer = credential,

                ApplicationName = "ManicTime GCal",

            });

        }



        public async Task<CalendarEventGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)

        {

            if (CalendarColors == null)

            {

                // This fetch builds its own service, so a first event query authorizes twice.
                await FetchCalendarColorsAsync(timelineKey);

            }

            var service = await CreateCalendarService(timelineKey).ConfigureAwait(false);

            return await GoogleApiService.GetCalendarEventsAsync(service, from, to, calendarIds, CalendarColors).ConfigureAwait(false);

        }



        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)

        {

            var service = await CreateCalendarService(timelineKey).ConfigureAwait(false);

            var calendarList = await GoogleApiService.GetCalendarListAsync(service);

            // Every returned entry becomes one item, in the order the API returned them.
            return calendarList.Items.Select(ReadItem).ToArray();

        }



        private async Task FetchCalendarColorsAsync(string timelineKey)

        {

            var service = await CreateCalendarService(timelineKey).ConfigureAwait(false);

            CalendarColors = await GoogleApiService.GetColorsAsync(service);

        }



        private System.Windows.Media.Color GetColor(int color)

        {

            // Splits a packed ARGB int into bytes. For example, 0xFF336699 gives A=255, R=0x33,
            // G=0x66 and B=0x99.
            var c = System.Drawing.Color.FromArgb(color);

            return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);

        }



        private GoogleCalendarListItem ReadItem(CalendarListEntry entry)

        {

            // Items start unchecked. The entry's background color goes through ColorHelper.ToArgb
            // and GetColor to become a WPF brush.
            return new GoogleCalendarListItem

            {

                IsChecked = false,

                Summary = entry.Summary,

                Id = entry.Id,

                Description = entry.Description,

                BackgroundColor = new SolidColorBrush(GetColor(ColorHelper.ToArgb(entry.BackgroundColor))),

            };

        }

    }

}
