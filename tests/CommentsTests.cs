/*
 * Runs a comment through create, read, update and delete while a user is signed in, and checks how
 * writes fail without one. Success is reported as an empty string, and failure as an error text or
 * a key of -1.
 */
using System.Linq;
using System.Web;
using Lannera.Afx.Services.Comments;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class CommentsTests
    {
        [Fact]
        public void CreateUpdateAndDeleteAComment()
        {
            string userName;
            long userID = Db.NewUser(out userName);
            long itemID = Db.NewItem();
            // Signing in with the name upper-cased still ties the comment to the user, so the
            // account name is matched regardless of case.
            Db.SignIn(userName.ToUpper());
            var comments = new CommentsDatabase();

            var created = comments.Create(3, itemID, "First");
            // An empty Value means the create succeeded.
            Assert.Equal("", created.Value);
            var comment = comments.GetComment(created.Key);
            Assert.Equal("First", comment.Comments);
            Assert.Equal(userID, comment.UserCreatedBy.UserID);
            Assert.Equal(created.Key, comments.GetComments(3, itemID).Single().CommentID);

            Assert.Equal("", comments.Update(created.Key, "Second"));
            // A new instance reads the comment back separately from the one that wrote it.
            Assert.Equal("Second", new CommentsDatabase().GetComment(created.Key).Comments);

            Assert.Equal("", comments.Delete(created.Key));
            Assert.Null(new CommentsDatabase().GetComment(created.Key));
            Assert.Empty(new CommentsDatabase().GetComments(3, itemID));
            // Deleting a comment that is already deleted returns the error text, spelled as the
            // code returns it.
            Assert.Equal("Unknown error occured", comments.Delete(created.Key));
        }

        [Fact]
        public void WritesWithNoSignedInUserFail()
        {
            // Sets a request context with no user, so there is no name to record as the author.
            Db.SignIn(null);
            var comments = new CommentsDatabase();

            var created = comments.Create(3, Db.NewItem(), "Nobody");

            Assert.Equal(-1, created.Key);
            Assert.Equal("Unknown error occured", created.Value);
            Assert.Equal("Unknown error occured", comments.Update(1, "Nobody"));

            // With no request context at all, writes still fail without throwing, but the update
            // and delete messages are not fixed to one text.
            HttpContext.Current = null;
            Assert.Equal(-1, comments.Create(3, Db.NewItem(), "Nobody").Key);
            Assert.NotEqual("", comments.Update(1, "Nobody"));
            Assert.NotEqual("", comments.Delete(1));
        }
    }
}
