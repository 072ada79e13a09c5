document.addEventListener('click', async event => {
    if (!event.target.closest('#AuthorityBranchChangeLink')) return;
    event.preventDefault();
    const dialog = document.createElement('div');
    dialog.innerHTML = await (await fetch('/EvviRel/BranchAuthority/AuthorityBranchChangeModal')).text();
    document.body.append(dialog);
    dialog.querySelector('form').addEventListener('submit', async submit => {
        submit.preventDefault();
        const response = await fetch(submit.target.action, { method: 'POST', body: new FormData(submit.target) });
        if (response.ok) location.reload();
        else alert(await response.text());
    });
});
