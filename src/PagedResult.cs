/*
 * Holder for one page of entities as Rows, plus a separate Total count; Rows stays null until it
 * is set.
 */
using System.Collections.Generic;

public class PagedResult<T> where T: BaseEntity
{
	public PagedResult()
	{
	}

    private int _total;
    public int Total 
    {
        get { return _total; }
        set { _total = value; }
    }


    private List<T> _rows;
    public List<T> Rows
    {
        get { return _rows; }
        set { _rows = value; }
    }
    
	
}
