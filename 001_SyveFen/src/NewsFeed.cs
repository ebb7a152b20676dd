/*
 * Keeps an observable list of News items; callers append through AddNews, and listeners on the
 * collection see each addition.
 */
using OBVENO.DataFeedsCore;
using System.Collections.ObjectModel;

public sealed class NewsFeed
{
    private readonly ObservableCollection<News> newsCollection;
    public NewsFeed()
    {
        this.newsCollection = new ObservableCollection<News>();
    }
    /// <summary>
    /// Always returns the instance created in the constructor, so bindings stay attached.
    /// </summary>
    public ObservableCollection<News> NewsCollection
    {
        get
        {
            return  this.newsCollection;
        }
    }
    public void Reset() { }
    public void AddNews(News newsToAdd)
    {
        this.newsCollection.Add(newsToAdd);
    }
}
