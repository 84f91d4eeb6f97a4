/*
 * Checks the document line the host reports for desktop windows 1 to 4: the selected tab's file,
 * no document, an open mail and a meeting.
 */
namespace Tests;

public class DocumentTests
{
    [Fact]
    public void AffinityPhotoDocumentIsTheSelectedTab()
    {
        Assert.Contains("document: poster.afphoto | /home/ann/poster.afphoto | Document", HostRun.Window(1));
        Assert.Contains("document: none", HostRun.Window(2));
    }

    [Fact]
    public void NewOutlookDocumentIsTheOpenMailOrMeeting()
    {
        Assert.Contains("document: Document.EmailSubject | Document.From Alice, Document.Subject Budget | Email subject", HostRun.Window(3));
        Assert.Contains("document: Document.Meeting | Document.Title Planning | Calendar event", HostRun.Window(4));
    }
}
