// Les pages de HackMaster Pro dans Chromium, avec les scripts que Form1 y injecte.
import { test, before, after } from 'node:test';
import assert from 'node:assert/strict';
import { readFileSync } from 'node:fs';
import { chromium } from 'playwright-core';

const src = new URL('../../src/', import.meta.url);
const form1 = readFileSync(new URL('Form1.cs', src), 'utf8');

// La chaîne verbatim C# (@"...") qui suit le repère, avec "" lu comme ".
function chaineVerbatim(repere) {
  let i = form1.indexOf('@"', form1.indexOf(repere)) + 2, s = '';
  for (; ; i++) {
    if (form1[i] !== '"') s += form1[i];
    else if (form1[i + 1] === '"') { s += '"'; i++; }
    else return s;
  }
}

let navigateur;
before(async () => {
  navigateur = await chromium.launch({ executablePath: '/usr/bin/chromium', args: ['--no-sandbox', '--disable-gpu', '--disable-background-networking', '--disable-component-update', '--disable-sync'] });
});
after(() => navigateur.close());

async function ouvrir(fichier, script) {
  const page = await navigateur.newPage({ viewport: { width: 900, height: 600 } });
  const erreurs = [];
  page.on('pageerror', e => erreurs.push(e.message));
  await page.addInitScript(() => {
    window.__messages = [];
    window.chrome = { webview: { postMessage: m => window.__messages.push(m) } };
  });
  await page.goto(new URL(fichier, src).href);
  await page.addScriptTag({ content: script });
  return { page, erreurs, messages: () => page.evaluate(() => window.__messages.splice(0)) };
}

test('le script pont tourne sans erreur sur index.html et ses boutons postent les actions', async () => {
  const { page, erreurs, messages } = await ouvrir('index.html', chaineVerbatim('string ScriptPontHackMaster()'));
  assert.deepEqual(erreurs, []);
  assert.match(await page.locator('#nav-tabs-container').innerText(), /SSD & Nettoyage/);

  await page.click('.tab >> text=Windows');
  await page.locator('#win-run-table .exe-b').first().click();
  await page.locator('#win-apps-table .exe-b').nth(4).click();
  await page.click('.tab >> text=Devs');
  await page.click('.hack-card[data-id="dev1"] .exe-b');
  await page.click('.tab >> text=Divers');
  await page.click('button:text-is("Matrix")');
  await page.click('button:text-is("Matrix")');
  assert.deepEqual(await messages(), ['RUN|ncpa.cpl', 'SIM_KEY|win5', 'RESET_TASKBAR|', 'FX_MATRIX|ON', 'FX_MATRIX|OFF']);
  assert.deepEqual(erreurs, []);
});

test('le jeu, avec le script de PageChargee, poste l\'impact puis le crash', async () => {
  const { page, erreurs } = await ouvrir('twin_breaker_jeu_d_avion_3d_v10.html', chaineVerbatim('string hookJs'));
  await page.waitForFunction(() => window.__messages.some(m => m.startsWith('GAME_CRASH|')), null, { timeout: 40000 });
  const recus = await page.evaluate(() => window.__messages);
  assert.equal(recus.filter(m => m === 'GAME_IMPACT|').length, 3);
  assert.match(recus.at(-1), /^GAME_CRASH\|Percuté par .+ après \d+ m$/);
  assert.deepEqual(erreurs, []);
});
